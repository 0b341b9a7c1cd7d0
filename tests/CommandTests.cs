/*
 * Runs the BLOOKUPTABLE command on a drawing from Drawing.Open, feeding picks as console lines and
 * checking what it writes and whether the dialog opens. The tests treat pick 2 as the lookup
 * action and pick 3 as some other object. An empty line answers Enter, and the end of input
 * cancels. Drawing.ClickWhenShown picks the button that is clicked once a dialog shows.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace Autodesk.AutoCAD.AuthoringEnvironment.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Runs BLOOKUPTABLE on the typed picks and returns what it wrote.
        /// </summary>
        private static string Run(string picks)
        {
            // Console.Out is restored in the finally block, so a command that throws doesn't leave
            // later output captured.
            StringWriter output = new StringWriter();
            TextWriter oldOut = Console.Out;
            Console.SetIn(new StringReader(picks));
            Console.SetOut(output);
            try
            {
                new Commands().BlookupTable();
            }
            finally
            {
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        [Fact]
        public void LoadingThePluginHandsTheHostTheDialog()
        {
            ObjectId actionId = Drawing.Open("10", "Small");
            new LookupDialogApplication().Initialize();

            Drawing.ClickWhenShown(dialog => dialog.OkBtn);
            // Initialize has handed the host a delegate, which returns true when the dialog ends
            // with OK and false when it ends with Cancel.
            Assert.True(AcAeNetServices.InvokeLookupDialogProc(actionId));
            Drawing.ClickWhenShown(dialog => dialog.CancelBtn);
            Assert.False(AcAeNetServices.InvokeLookupDialogProc(actionId));
        }

        [Fact]
        public void OutsideBlockEditingTheCommandIsNotAllowed()
        {
            Drawing.Open("10", "Small");
            Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("BLOCKEDITOR", (short)0);

            string output = Run("2\n");

            // BLOCKEDITOR 0 means no block is being edited, so the command writes only its refusal
            // and never prompts.
            Assert.Equal(LocalResources.GetString("CmdNotAllowed"), output.Trim());
        }

        [Fact]
        public void APickThatIsNoLookupActionAsksAgainUntilOneOpensTheDialog()
        {
            Drawing.Open("10", "Small");
            bool opened = false;
            Drawing.ClickWhenShown(dialog => { opened = true; return dialog.CancelBtn; });

            string output = Run("3\n2\n");

            Assert.Contains(LocalResources.GetString("ErrNotLookupAction"), output);
            // Splitting on the prompt gives one more piece than the number of prompts. So 2 means
            // one prompt for the rejected pick 3 and one more before pick 2.
            Assert.Equal(2, output.Split(new string[] { LocalResources.GetString("PromptSelectLookup") }, StringSplitOptions.None).Length - 1);
            Assert.True(opened);
        }

        [Fact]
        public void APreselectedLookupActionOpensTheDialogWithoutAPrompt()
        {
            ObjectId actionId = Drawing.Open("10", "Small");
            // With object 2 in the pick-first set, SelectImplied returns OK, so the command reads
            // nothing from the console.
            Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor
                .SetImpliedSelection(new ObjectId[] { actionId.Database.GetObjectId(2) });
            bool opened = false;
            Drawing.ClickWhenShown(dialog => { opened = true; return dialog.CancelBtn; });

            string output = Run("");

            Assert.True(opened);
            Assert.DoesNotContain(LocalResources.GetString("PromptSelectLookup"), output);
        }

        [Fact]
        public void EnterOrCancelAtThePromptEndsTheCommand()
        {
            Drawing.Open("10", "Small");

            // The single prompt in each output shows that an empty line gives None, so the command
            // must set AllowNone. Empty input gives Cancel, and neither case writes a message.
            Assert.Equal(LocalResources.GetString("PromptSelectLookup").Trim(), Run("\n").Trim());
            Assert.Equal(LocalResources.GetString("PromptSelectLookup").Trim(), Run("").Trim());
        }
    }
}
