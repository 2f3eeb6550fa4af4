/*
 * A Scriptable with connection queries for post-processing files. Both
 * Tp_PostProcessFilesAction.Action getters and every string getter return null, and both bool
 * checks return true. Its static constructor calls DicObserverStrategy.InvokeReg once.
 */
using Printer.Strategies;
using TaskProcessor.Communicator;
using Utils;

namespace System.Roles
{
    public class AdvisorRole : Scriptable
    {
        private String m_Identifier;

        public override string Name { get { return null; } protected set { } }
        public AdvisorRole() { }
        
        #region Singleton Implementation
        
        /// <summary>
        /// Returns null, so a caller must handle a missing Action before acting on it;
        /// SetupConnection behaves the same.
        /// </summary>
        public Tp_PostProcessFilesAction.Action ComputeConnection() { return null; }

        public string InsertConnection() { return null; }

        public string CountConnection() { return null; }

        public bool CheckConnection() { return true; }

        public Tp_PostProcessFilesAction.Action SetupConnection(){ return null; }

        public string FillConnection() { return null; }

        public string FlushConnection() { return null; }

        /// <summary>
        /// Returns true for every call, as CheckConnection does.
        /// </summary>
        public bool VerifyConnection() { return true; }

        #endregion

        #region Static Initialisation

        /// <summary>
        /// Runs InvokeReg once, before the first AdvisorRole is created.
        /// </summary>
        static AdvisorRole()
        {
            DicObserverStrategy.InvokeReg();
        }
        #endregion
    }
}
