/*
 * Provides a printer-queue communicator and an abstract install-info base whose members return
 * fixed values without reading their arguments or keeping state. The communicator accepts every
 * parameter, never reports cancelling and yields no attachments. The install-info base reports
 * itself enabled, configured and available but not installed, with version 0 and default share
 * modes. Each of the three types runs Messages.BaseMessage.FillRef from its own static
 * constructor, so it has run before that type's first use.
 */
using System.Collections.Generic;

using Utils;
using Utils.Archive;
using Printer.Writers;

namespace Printer.Queues
{
    public class Code : TaskProcessor.Communicator.Printer
    {
        static Code()
        {
            Messages.BaseMessage.FillRef();
        }

        /// <summary>
        /// Returns true without looking at param, so any parameter, null included, is accepted.
        /// </summary>
        public bool CanHandle(global::Printer.Definitions.Param param)
        {
            return true;
        }

        protected override bool IsCancelling()
        {
            return false;
        }

        protected override void OnWaitForTL() { }

        protected override void OnAbnormalExit(string task)
        {
        }
        protected override void OnCallback(string ident)
        {
        }
        /// <summary>
        /// entries is set to null, not an empty list, while the result is still OK, so a caller
        /// that walks entries after an OK result has to test for null first.
        /// </summary>
        public override ERetcode GetAttachments(string info, out List<Entry> entries, in List<string> srcPwd)
        {
            entries = null;
            return ERetcode.OK;
        }
        protected void Report(string text)
        {
        }

        private void Prepare()
        {
        }
        internal void Cleanup()
        {
        }
        internal void Reset()
        {
        }
    }

    public abstract partial class ProccesorParamsQueue : InstallInfo
    { 
        static ProccesorParamsQueue()
        {
            Messages.BaseMessage.FillRef();
        }

        public class SetupSettings : AppSettings
        {
            /// <summary>
            /// SetupSettings needs its own FillRef call because a nested type's static constructor
            /// runs separately, and touching SetupSettings does not run the outer one.
            /// </summary>
            static SetupSettings()
            {
                Messages.BaseMessage.FillRef();
            }

            public SetupSettings(bool wantsetup, string map)
            {
            }
        }

        internal UserResourceShareMode GetShareMode()
        {
            return default(UserResourceShareMode);
        }
        internal void SetShareMode(UserResourceShareMode mode)
        {
        }
        internal UserResourceShareMode GetDefaultShareMode()
        {
            return default(UserResourceShareMode);
        }
        internal void SetDefaultShareMode(UserResourceShareMode mode)
        {
        }
        internal bool IsEnabled()
        {
            return true;
        }
        internal bool IsInstalled()
        {
            return false;
        }
        internal bool IsConfigured()
        {
            return true;
        }
        internal bool IsAvailable()
        {
            return true;
        }
        /// <summary>
        /// Always 0, because SetVersion stores nothing and so calling it does not change what this
        /// returns.
        /// </summary>
        public int GetVersion()
        {
            return 0;
        }

        protected void SetVersion(int version)
        {
        }
        public ERetcode CheckShareMode(bool check, bool visible, string path, UserResourceShareMode currentMode, UserResourceShareMode newMode, bool force)
        {
            return default(ERetcode);
        }

        public virtual ERetcode ApplySettings(AppLogger logger, bool silent, bool force, string path, UserResourceShareMode currentMode, UserResourceShareMode newMode, bool openAfter)
        {
            return default(ERetcode);
        }

        /// <summary>
        /// Reports success with a null token, and settings is not read.
        /// </summary>
        protected virtual bool TryReadSettings(SetupSettings settings, out string token)
        {
            token = null;
            return true;
        }

        public override void OnSave_InstallInfoData(ref InstallInfoData instance, IniFile second)
        {
        }
        public virtual void UpdateSetting(string info, string attr)
        {
        }


        public ERetcode GetInstallPath(out string path)
        {
            path = null;
            return default(ERetcode);
        }

        private void FillPageMap(ref RecordPageMap map)
        {
        }

        private string GetPageMapText()
        {
            return null;
        }
    }
}
