/*
 * Declares a type whose shown members return fixed values: methods hand back null, true, zero or a
 * default PropertyAccess, and SetupPublisher reports a connection of 0. The static constructor
 * calls BaseMessage.FillRef once before the type is first used, and the nested types follow the
 * same pattern. Several nested structs fix their memory layout for interop, either packing
 * unsigned integers back to back or laying four bytes over one uint. The shown methods neither
 * read nor write the instance fields.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Printer.Messages;
using Utils;
using Microsoft.Win32;

namespace System.Bridges
{
    public partial class Expression
    {
        protected XmlLogger template;

        /// <summary>
        /// Being readonly, this can only be set by an initializer or a constructor, and the shown
        /// constructor sets none of these fields, so through it _Tag stays null.
        /// </summary>
        protected readonly string _Tag;

        protected readonly int m_Definition;

        protected readonly int rule;

        protected readonly bool @event;

        protected bool worker;

        private List<string> _Writer;

        /// <summary>
        /// SpecialName flags the method to tools as special; the body returns null on every call,
        /// so callers get no RegistryKey from it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        protected RegistryKey CallSetter()
        {
            return null;
        }

        /// <summary>
        /// Takes five arguments but stores none of them, so an object built here keeps every field
        /// at its default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Expression(string task, int position_visitor, int dir_Y, bool novalue2, bool iscfg3)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WritePublisher()
        {
            return true;
        }

        /// <summary>
        /// specmax is 6 when omitted. default(PropertyAccess) is null if PropertyAccess is a class,
        /// or an all-zero value if it is a struct.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PropertyAccess AssetPublisher(int specmax = 6)
        {
            return default(PropertyAccess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PropertyAccess DeletePublisher(string i, int ivk_Ptr = 6)
        {
            return default(PropertyAccess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private PropertyAccess SortPublisher(string v, string b, string state)
        {
            return default(PropertyAccess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string PushPublisher()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool CloneBroadcaster(string task)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CreatePublisher(string instance, string visitor, string filter)
        {
            return true;
        }

        /// <summary>
        /// An out parameter must be assigned before any return, so connection is set to 0u and true
        /// is returned for every info, null included.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetupPublisher(string info, out uint connection)
        {
            connection = 0u;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ClonePublisher()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] StopPublisher(string text)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string PopPublisher(byte[] first)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FlushPublisher(string value, int caller)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int PatchPublisher(char value)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte GetPublisher(string task)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SearchPublisher(string i)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int LogoutPublisher(uint referencemax)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CancelPublisher(uint valueHigh)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string StartPublisher()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string PreparePublisher(int max_key = 6)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string RevertPublisher(string instance)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AwakeSetter(string def)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ViewSetter(string setup)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string SetSetter()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string UpdateSetter()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string RemoveSetter()
        {
            return null;
        }

        /// <summary>
        /// Only instance6 is optional and defaults to null; the other seven arguments must be
        /// given, and the result is null whatever they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string AddSetter(string param, int predX, int offset_field, int x2size, string def3, int result4_Ptr, string col5, string instance6 = null)
        {
            return null;
        }

        /// <summary>
        /// IssuerMessage is passed by ref, so the caller's struct is not copied and any write would
        /// show in it; the body leaves it as is and returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadSetter(ref IssuerMessage param)
        {
            return true;
        }

        /// <summary>
        /// default(uint) is 0, so every res_ID, from 0 to uint.MaxValue, maps to 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static uint ChangeSetter(uint res_ID)
        {
            return default(uint);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string DefineSetter()
        {
            return null;
        }

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so FillRef
        /// has run before any method here.
        /// </summary>
        static Expression()
        {
            BaseMessage.FillRef();
        }

        /// <summary>
        /// Sequential layout with Pack = 1 puts the three uints at offsets 0, 4 and 8 with no
        /// padding, 12 bytes in all, so the struct matches a raw block of that size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct MapperSetterAdapter
        {
            internal uint m_PolicyMessage;

            internal uint m_InstanceMessage;

            internal uint _FactoryMessage;
        }


        /// <summary>
        /// Five uints at offsets 0, 4, 8, 12 and 16, 20 bytes in all with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct PrinterMessageMock
        {
            internal uint taskMessage;

            internal uint m_ClientMessage;

            internal uint rulesMessage;

            internal uint m_InfoMessage;

            internal uint m_ConnectionMessage;
        }


        /// <summary>
        /// Six uints at offsets 0 through 20 in steps of 4, 24 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct PredicateMessage
        {
            internal uint _MapperMessage;

            internal uint identifierMessage;

            internal uint _ExceptionMessage;

            internal uint m_CodeMessage;

            internal uint _CustomerMessage;

            internal uint errorMessage;
        }


        /// <summary>
        /// Explicit layout puts the four byte fields over _ItemMessage at offset 0, so writing one
        /// changes the other. On a little-endian machine _ItemMessage = 0x11223344 reads as
        /// m_ContainerMessage 0x44, _CallbackMessage 0x33, m_ModelMessage 0x22 and _DatabaseMessage
        /// 0x11.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct ExporterMessage
        {
            [FieldOffset(0)]
            internal byte m_ContainerMessage;

            [FieldOffset(1)]
            internal byte _CallbackMessage;

            [FieldOffset(2)]
            internal byte m_ModelMessage;

            [FieldOffset(3)]
            internal byte _DatabaseMessage;

            [FieldOffset(0)]
            public uint _ItemMessage;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool MapRef()
            {
                return true;
            }

            /// <summary>
            /// Reading the property yields null on every call.
            /// </summary>
            public UserResourceShareMode Settings
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return null;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            [SpecialName]
            public bool CheckRef()
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            [SpecialName]
            public UserResourceShareMode NewRef()
            {
                return null;
            }

            /// <summary>
            /// A struct's static constructor runs before its first static member access or explicit
            /// constructor call; default(ExporterMessage) alone does not trigger it.
            /// </summary>
            static ExporterMessage()
            {
                BaseMessage.FillRef();
            }
        }


        /// <summary>
        /// Private and sealed, so only Expression can create it; nothing shown sets tokenMessage.
        /// </summary>
        private sealed class IdentifierSetterAdapter
        {
            public string tokenMessage;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public IdentifierSetterAdapter()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool RegisterRef(string x)
            {
                return true;
            }

            static IdentifierSetterAdapter()
            {
                BaseMessage.FillRef();
            }
        }


        /// <summary>
        /// LayoutKind.Auto lets the runtime reorder the fields, and the Expression reference makes
        /// the struct non-blittable, so it is not a fixed-layout block like its siblings; it groups
        /// a string, an Expression and a uint for ReadSetter.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct IssuerMessage
        {
            public string m_ContextMessage;

            public Expression _HelperMessage;

            public uint advisorMessage;
        }


        /// <summary>
        /// Same shape as MapperSetterAdapter: three uints at offsets 0, 4 and 8, 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct DispatcherPublisherBridge
        {
            public uint _ThreadMessage;

            public uint m_ReponseMessage;

            public uint proccesorMessage;
        }
    }
}
