// Stand-in for the CAD host's editor API: messages go to standard output and a pick is read from
// standard input as an object's number.
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        None,
        Cancel,
        Error
    }

    public class PromptEntityOptions
    {
        public PromptEntityOptions(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
        public bool AllowNone { get; set; }
    }

    public class PromptEntityResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId)
        {
            Status = status;
            ObjectId = objectId;
        }

        public PromptStatus Status { get; private set; }
        public ObjectId ObjectId { get; private set; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId objectId)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; private set; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] mIds;

        internal SelectionSet(ObjectId[] ids)
        {
            mIds = ids;
        }

        public int Count
        {
            get { return mIds.Length; }
        }

        public SelectedObject this[int index]
        {
            get { return new SelectedObject(mIds[index]); }
        }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; private set; }
        public SelectionSet Value { get; private set; }
    }

    public class Editor
    {
        private readonly Database mDatabase;
        private ObjectId[] mImpliedSelection = new ObjectId[0];

        internal Editor(Database database)
        {
            mDatabase = database;
        }

        public void WriteMessage(string message)
        {
            // This stub ends every message with a line break and sends it to standard output,
            // unlike AutoCAD, whose WriteMessage adds no line break and writes to the command
            // line.
            Console.WriteLine(message);
        }

        /// <summary>
        /// Sets the pick-first set, which SelectImplied returns.
        /// </summary>
        public void SetImpliedSelection(ObjectId[] ids)
        {
            mImpliedSelection = ids;
        }

        public PromptSelectionResult SelectImplied()
        {
            PromptStatus status = mImpliedSelection.Length > 0 ? PromptStatus.OK : PromptStatus.Error;
            return new PromptSelectionResult(status, new SelectionSet(mImpliedSelection));
        }

        /// <summary>
        /// Reads a pick as one line: an object's number picks it, an empty line is None where
        /// AllowNone is set, and the end of input cancels. Anything else asks again.
        /// </summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                Console.Write(options.Message);
                string line = Console.In.ReadLine();
                if (line == null)
                    return new PromptEntityResult(PromptStatus.Cancel, new ObjectId());
                if (Console.IsInputRedirected)
                    Console.WriteLine(line);
                line = line.Trim();
                if (line.Length == 0 && options.AllowNone)
                    return new PromptEntityResult(PromptStatus.None, new ObjectId());

                int number;
                if (int.TryParse(line, out number))
                {
                    ObjectId id = mDatabase.GetObjectId(number);
                    if (!id.IsNull)
                        return new PromptEntityResult(PromptStatus.OK, id);
                }
            }
        }
    }
}
