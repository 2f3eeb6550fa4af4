/*
 * A Scriptable with a public m_State field and a set of Singleton operations, each returning a
 * fixed value. Bool results are true, int results zero, and strings and the List<string> null.
 * VerifySingleton builds a new Verbosity, and AwakeSingleton does nothing. Its static constructor
 * calls DicObserverStrategy.InvokeReg once before the type is first used.
 */
using System.Collections.Generic;
using Printer.Strategies;
using System.Shared;
using Utils;

namespace ToPrinter
{
    public class Options : Scriptable
    {
        private string _Exporter;
        /// <summary>
        /// A public field rather than a property, so any caller can read or overwrite it directly
        /// with no check.
        /// </summary>
        public string m_State;
        public override string Name { get { return null; } protected set { } }

        public Options() { }

        #region Singleton Implementation

        public void AwakeSingleton() { }

        public bool DeleteSingleton() { return true; }

        public int FindSingleton() { return 0; }

        public bool PatchSingleton() { return true; }

        public bool AddSingleton() { return true; }

        public bool ConnectSingleton() { return true; }

        public int ResolveSingleton() { return 0; }

        public bool InvokeSingleton() { return true; }

        public bool DefineSingleton() { return true; }

        /// <summary>
        /// Returns null rather than an empty list, so callers that iterate the result must test for
        /// null first.
        /// </summary>
        public List<string> ReadSingleton() { return null; }

        public int LogoutSingleton() { return 0; }

        public bool SelectSingleton() { return true; }

        public bool InitSingleton() { return true; }

        public bool RegisterSingleton() { return true; }

        public string ComputeSingleton() { return null; }

        public string InsertSingleton() { return null; }

        public string CountSingleton() { return null; }

        public string CheckSingleton() { return null; }

        public string SetupSingleton() { return null; }

        public bool FillSingleton() { return true; }

        public string FlushSingleton() { return null; }

        /// <summary>
        /// Builds a Verbosity through its parameterless form on each call rather than returning a
        /// stored setting.
        /// </summary>
        public IXLogger.Verbosity VerifySingleton() { return new IXLogger.Verbosity(); }

        public string PrintSingleton() { return null; }

        public string MoveSingleton() { return null; }

        #endregion

        #region Static Dynamic Registry

        /// <summary>
        /// Runs InvokeReg once, before the first Options instance or static member is used.
        /// </summary>
        static Options()
        {
            DicObserverStrategy.InvokeReg();
        }
        #endregion
    }
}
