using System;
using System.Runtime.CompilerServices;

namespace Renrozo
{
    /// <summary>
    /// Contains supported version information and version constants for this
    /// assembly.
    /// </summary>
    class Version
    {
        //
        // NOTE TO MAINTAINERS:
        // Keep these values in sync if the native USB bulk Driver DLL has been
        // changed
        //

        /// <summary>
        /// Contains the supported version of the native USB Bulk Driver DLL as
        /// an assembly version string
        /// </summary>
        public const string DLL_ASSEMBLY_VERSION_STRING = "1.02.6.0";

        /// <summary>
        /// Contains the supported version of the native USB Bulk Driver DLL
        /// </summary>
        public const int DLL_VERSION = 10206;

        /// <summary>
        /// Contains the supported version of the native USB Bulk Driver DLL as
        /// a String
        /// </summary>
        public const string DLL_VERSION_STRING = "1.02f\0";

        /// <summary>
        /// Contains the supported version of the native USB Bulk Driver DLL as
        /// a comma separated String
        /// </summary>
        public const string DLL_VERSION_NUMERIC = "1,02,6";
    }
}
