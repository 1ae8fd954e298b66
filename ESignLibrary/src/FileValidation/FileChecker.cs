/*
 * Wraps file-path checks (existence, deletion, refresh and text reading) around FileInfo and turns
 * exceptions raised inside each try block into a false result or a fallback value. Each worker
 * method casts its object argument to string and builds a FileInfo. It routes property reads and
 * actions through BoolGetter, ObjectAction and TextGetter. The Try and WithResult variants reset a
 * caller-supplied OperationResult and record the exception message in it, and the plain wrappers
 * call them and keep only the boolean. Both FileChecker and the nested OperationResult run
 * Localizer, ConfigurationHost and HandlerRegistry setup in their constructors, so every
 * OperationResult construction repeats that setup.
 */
using System;
using System.IO;

namespace FileValidation
{
    internal class FileChecker
    {
        /// <summary>
        /// Untyped holder read by IsSharedStateUnset and GetSharedState, and GetSharedState casts
        /// it to FileChecker.
        /// </summary>
        internal static object sharedState;

        /// <summary>
        /// Each instance construction repeats localizer preparation and then configuration install,
        /// after the static constructor has already run once for the type.
        /// </summary>
        public FileChecker()
        {
            PrepareLocalizer();
            InstallConfiguration();
        }

        /// <summary>
        /// The runtime runs this once before FileChecker is first used, and it initializes the
        /// localizer, prepares it, then runs the startup handlers, in that order.
        /// </summary>
        static FileChecker()
        {
            InitializeLocalizer();
            Localizer.Runtime2.Prepare();
            RunStartup();
        }

        public static bool CheckFileExists(object filePath)
        {
            // Stays false when the cast, the FileInfo construction or the Exists query throws, so
            // a null or non-string argument reads as a missing file.
            bool exists = false;
            try
            {
                FileInfo file = new FileInfo((string)filePath);
                exists = BoolGetter.Invoke(file, BoolGetter.Exists);
            }
            catch (Exception ex)
            {
                // Constructing this result runs the localizer preparation and configuration
                // install from the OperationResult constructor.
                OperationResult result = new OperationResult(true, "");
                result.IsSuccess = false;
                result.ErrorMessage = TextGetter.Invoke(ex, TextGetter.Message);
            }
            return exists;
        }

        public static bool CheckFileReadable(object filePath)
        {
            bool readable = false;
            try
            {
                FileInfo file = new FileInfo((string)filePath);
                bool exists = BoolGetter.Invoke(file, BoolGetter.Exists);
                // A missing file skips the second query and leaves the return value false.
                if (exists)
                {
                    readable = BoolGetter.Invoke(file, BoolGetter.IsReadOnly);
                }
            }
            catch (Exception ex)
            {
                OperationResult result = new OperationResult(true, "");
                result.IsSuccess = false;
                result.ErrorMessage = TextGetter.Invoke(ex, TextGetter.Message);
            }
            return readable;
        }

        /// <summary>
        /// This wrapper keeps only the boolean; callers that need the error message should call
        /// DeleteFileWithResult.
        /// </summary>
        public static bool DeleteFile(object filePath)
        {
            OperationResult result = new OperationResult(true, "");
            bool valid = DeleteFileWithResult(filePath, ref result);
            return valid;
        }

        public static bool DeleteFileWithResult(object filePath, ref OperationResult result)
        {
            // Overwrites whatever the caller passed in, so IsSuccess starts true and only a caught
            // exception sets it to false, and a path that does not exist is not treated as an
            // error and returns true.
            result = new OperationResult(true, "");
            try
            {
                FileInfo file = new FileInfo((string)filePath);
                bool exists = BoolGetter.Invoke(file, BoolGetter.Exists);
                if (exists)
                {
                    // Reached only after Exists reports true, and any exception thrown here is
                    // caught below and recorded in result.
                    ObjectAction.Invoke(file, ObjectAction.Delete);
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.ErrorMessage = TextGetter.Invoke(ex, TextGetter.Message);
            }
            return result.IsSuccess;
        }

        public static bool ValidateFileChecked(object filePath)
        {
            OperationResult result = new OperationResult(true, "");
            // Only the boolean survives, so the message recorded by TryValidateFile is lost here.
            bool valid = TryValidateFile(filePath, ref result);
            return valid;
        }

        /// <summary>
        /// Same flow as DeleteFileWithResult, but an existing file is refreshed instead of
        /// deleted.
        /// </summary>
        public static bool TryValidateFile(object filePath, ref OperationResult result)
        {
            // For an existing file Exists is true, Refresh runs and the method returns true unless
            // it throws, and for a missing file Refresh is skipped and the result is still true.
            result = new OperationResult(true, "");
            try
            {
                FileInfo file = new FileInfo((string)filePath);
                bool exists = BoolGetter.Invoke(file, BoolGetter.Exists);
                if (exists)
                {
                    ObjectAction.Invoke(file, ObjectAction.Refresh);
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.ErrorMessage = TextGetter.Invoke(ex, TextGetter.Message);
            }
            return result.IsSuccess;
        }

        public static bool ValidateFileStrict(object filePath)
        {
            OperationResult result = new OperationResult(true, "");
            bool valid = TryValidateFileStrict(filePath, ref result);
            return valid;
        }

        /// <summary>
        /// Same flow as DeleteFileWithResult, but an existing file is refreshed instead of
        /// deleted.
        /// </summary>
        public static bool TryValidateFileStrict(object filePath, ref OperationResult result)
        {
            // The body matches TryValidateFile step for step, so the two give the same outcome for
            // the same path.
            result = new OperationResult(true, "");
            try
            {
                FileInfo file = new FileInfo((string)filePath);
                bool exists = BoolGetter.Invoke(file, BoolGetter.Exists);
                if (exists)
                {
                    ObjectAction.Invoke(file, ObjectAction.Refresh);
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.ErrorMessage = TextGetter.Invoke(ex, TextGetter.Message);
            }
            return result.IsSuccess;
        }

        public static string ReadFileText(object filePath)
        {
            // Stays null only if an exception escapes the catch block, because success assigns the
            // file text and failure assigns the path.
            string text = null;
            try
            {
                FileInfo file = new FileInfo((string)filePath);
                text = TextGetter.Invoke(file, TextGetter.ReadAllText);
            }
            catch (Exception ex)
            {
                OperationResult result = new OperationResult(true, "");
                result.IsSuccess = false;
                result.ErrorMessage = TextGetter.Invoke(ex, TextGetter.Message);
                // On failure the input path is returned in place of the file text, and a
                // non-string argument makes this cast throw again, so that exception leaves the
                // method.
                text = (string)filePath;
            }
            return text;
        }

        internal static bool IsSharedStateUnset()
        {
            return sharedState == null;
        }

        internal static FileChecker GetSharedState()
        {
            // Returns null while sharedState is unset and throws InvalidCastException if it holds
            // anything other than a FileChecker.
            return (FileChecker)sharedState;
        }

        internal static void PrepareLocalizer()
        {
            Localizer.Runtime2.Prepare();
        }

        internal static void InstallConfiguration()
        {
            ConfigurationHost.Installer.Install();
        }

        internal static void InitializeLocalizer()
        {
            Localizer.Runtime2.Initialize();
        }

        internal static void RunStartup()
        {
            HandlerRegistry.StartupRunner.Run();
        }

        /// <summary>
        /// Because this is a mutable struct, the Try methods take it by ref so that the fields set
        /// in their catch blocks reach the caller.
        /// </summary>
        public struct OperationResult
        {
            internal static object sharedInstance;

            public bool IsSuccess;

            public string ErrorMessage;

            /// <summary>
            /// Runs localizer preparation and configuration install on every construction, and
            /// ErrorMessage starts empty whatever message is passed, so only the catch blocks fill
            /// it.
            /// </summary>
            public OperationResult(bool isSuccess, string message)
            {
                PrepareLocalizer();
                InstallConfiguration();
                IsSuccess = isSuccess;
                ErrorMessage = "";
            }

            /// <summary>
            /// Runs once before the struct is first used, separately from FileChecker's static
            /// constructor, and calls the nested PrepareLocalizer, which reaches the same
            /// Localizer.Runtime2.Prepare call.
            /// </summary>
            static OperationResult()
            {
                Localizer.Runtime2.Initialize();
                PrepareLocalizer();
                HandlerRegistry.StartupRunner.Run();
            }

            internal static bool IsInstanceUnset()
            {
                return sharedInstance == null;
            }

            internal static object GetInstanceValue()
            {
                // Returns sharedInstance as a plain object with no cast, null while it is unset.
                return sharedInstance;
            }

            internal static void PrepareLocalizer()
            {
                Localizer.Runtime2.Prepare();
            }

            internal static void InstallConfiguration()
            {
                ConfigurationHost.Installer.Install();
            }
        }
    }
}
