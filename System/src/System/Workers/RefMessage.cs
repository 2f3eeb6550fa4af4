/*
 * An expression bridge that runs FillRef in its static constructor and otherwise does no work.
 * Execute returns false whatever silent is, while Validate, Verify and CloneBroadcaster return
 * true. The private steps have empty bodies, so no call changes any state.
 */
using System.Runtime.CompilerServices;
using System.Drawing.Printing;

using Utils;
using Utils.Archive;

using Printer.Readers;
using Printer.Writers;
using Printer.Definitions;
using Printer.Models;

namespace System.Workers
{
    public class RefMessage : Bridges.Expression
    {
        static RefMessage()
        {
            global::Printer.Messages.BaseMessage.FillRef();
        }

        public bool Execute(bool silent)
        {
            return false;
        }
        private void Prepare(bool firstinstall) { }
        internal bool Validate()
        {
            return true;
        }
        private void Unpack() 
        { 
        }
        
        private void Apply(CEF item)
        {
        }

        private bool Verify()
        {
            return true;
        }

        public override bool CloneBroadcaster(string param)
        {
            return true;
        }

        private void Finish()
        { 
        } 
    }
}
