/*
 * Central constants for the application: identity and version strings, folder and file paths, the
 * process bitness, and the upper-case dotted keys read from the setup file. Paths come from the
 * user's roaming application data folder or the assembly's location. Computed paths are static
 * readonly because they are built at type initialization, while literals are const.
 */
using System;
using System.IO;
using System.Reflection;
using DesktopBroadcaster.Config.Dto;

namespace DesktopBroadcaster.Config
{
    public static class Constants
    {
        public const bool Debug = false;
        public const string ApplicationId = "DesktopBroadcaster/84663FF0-8B24-4475-9D0B-F24520985097";
        public const string ApplicationName = "Desktop Broadcaster";
        public const string ApplicationLongName = "Desktop Broadcast App";
        /// <summary>
        /// Same literal values as ThisAssembly.AssemblyFileVersion and
        /// AssemblyInformationalVersion, but held separately.
        /// </summary>
        public const string ApplicationVersion = "1.1.92.47046";
        public const string ApplicationInformationalVersion = "1.1.92+c6b7f91b98";

        public const string CefLogFilePrefix = "debug";
        /// <summary>
        /// Spaces removed: "Desktop Broadcaster" gives "DesktopBroadcaster", the folder name under
        /// the application data folder.
        /// </summary>
        public static readonly string ApplicationShortName = ApplicationName.Replace(" ", string.Empty);
        public static readonly string ApplicationDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationShortName);
        public static readonly string CefDataFolder = Path.Combine(ApplicationDataFolder, "CEF");
        public static readonly string CefCachePath = Path.Combine(CefDataFolder, "Cache");
        /// <summary>
        /// A 4-byte pointer means a 32-bit process and maps to x86; any other size maps to x64.
        /// </summary>
        public static readonly ArchType ApplicationTargetPlatform = IntPtr.Size == 4 ? ArchType.x86 : ArchType.x64;

        public static class Brand
        {
            internal const string ResourcesFolder = "Resources";

            /// <summary>
            /// Absolute paths built from the folder holding this assembly, so they don't depend on
            /// the working directory.
            /// </summary>
            public static readonly string LogoText = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ResourcesFolder, "logo.png");
            public static readonly string ConfigJson = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ResourcesFolder, "config.json");
        }

        public static class InternalResources
        {
            /// <summary>
            /// Relative path, unlike the Brand paths; file APIs resolve it against the process's
            /// current directory.
            /// </summary>
            private static readonly string InternalResourcesFolder = Path.Combine(Brand.ResourcesFolder, "Internal");
            public static readonly string NoScreenshotPng = Path.Combine(InternalResourcesFolder, "noscreenshot.png");
        }

        public static class IPC
        {
            public const string Close = "B074CCF5-8BC2-4219-AF16-0BE3ED4180A0";
        }

        /// <summary>
        /// Keys in the flattened setup dictionary. Each dotted name is the JSON path of a nested
        /// property; for example, WINDOW.SIZE.WIDTH comes from {"WINDOW":{"SIZE":{"WIDTH":...}}}.
        /// </summary>
        public static class Session
        {
            public static class Install
            {
                public const string Url = "INSTALL.URL";
                public const string Key = "INSTALL.KEY";
                public const string Force = "INSTALL.FORCE";
            }

            public static class Window
            {
                public const string Position = "WINDOW.POSITION";
                public const string AlwaysOnTop = "WINDOW.ALWAYSONTOP";
                public const string CanMinimize = "WINDOW.CANMINIMIZE";
                public const string CanMove = "WINDOW.CANMOVE";
                public const string CanExit = "WINDOW.CANEXIT";
                public const string ShowInTaskbar = "WINDOW.SHOWINTASKBAR";

                public static class Alignment
                {
                    public const string Horizontal = "WINDOW.ALIGNMENT.HORIZONTAL";
                    public const string Vertical = "WINDOW.ALIGNMENT.VERTICAL";

                    public static class Offset
                    {
                        public const string X = "WINDOW.ALIGNMENT.OFFSET.X";
                        public const string Y = "WINDOW.ALIGNMENT.OFFSET.Y";
                    }
                }

                public static class Size
                {
                    public const string Width = "WINDOW.SIZE.WIDTH";
                    public const string Height = "WINDOW.SIZE.HEIGHT";
                }
            }
        }
    }
}
