/*
 * Turns missing-API failures (missing methods, fields, members or types) into a crash popup that
 * names the blamed mod and the library version it expected. Reports come in two ways. Plugins can
 * pass caught exceptions to HandleException, and the Unity log hook matches the text of exceptions
 * that Unity logs. Both paths extract the missing member, resolve the mod and hand a
 * PendingCrashReport to EnqueueOrShowPopup. While the popup UI is absent, reports wait in a queue
 * that is retried on each scene load. Initialize must run for the log hook and the scene-load
 * retry to be active, and Shutdown detaches both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.SceneManagement;
using WELLEBEX;
using WELLEBEX.Popups;

namespace WELLEBEX.Core
{
    public static class WELLEBEXCrashHandler
    {
        /// <summary>
        /// Guards the event subscriptions. A second Initialize does nothing until Shutdown clears
        /// this, so each handler is attached at most once.
        /// </summary>
        private static bool _initialized;
        /// <summary>
        /// The member name of the last report (with its frame) is stored so that the log hook ignores
        /// the same exception once it has been reported, by HandleException or by the hook itself.
        /// </summary>
        private static int _lastHandledFrame = -1;
        /// <summary>
        /// Shared by both report paths. When HandleException sets it, a later log entry whose
        /// extracted member is equal is dropped by the hook.
        /// </summary>
        private static string _lastHandledSignature = string.Empty;

        /// <summary>
        /// Holds everything the popup shows, so a report can be built when the failure happens and
        /// shown later, once the UI exists. ExpectedVersion already carries its own "v" prefix, or
        /// is null when unknown.
        /// </summary>
        private struct PendingCrashReport
        {
            public string ExceptionType;
            public string ModName;
            public string MissingMember;
            public string ExpectedVersion;
            public string InstalledVersion;
        }

        /// <summary>
        /// First-in, first-out store of reports raised while the popup UI is missing.
        /// EnqueueOrShowPopup fills it, FlushPendingPopups drains it, and Shutdown does not clear
        /// it.
        /// </summary>
        private static readonly Queue<PendingCrashReport> _pendingReports = new Queue<PendingCrashReport>();

        /// <summary>
        /// Subscribes to Unity's log stream and to scene loads. Repeat calls are ignored while the
        /// handler is already initialized.
        /// </summary>
        public static void Initialize(MonoBehaviour host)
        {
            if (_initialized)
                return;

            _initialized = true;

            Application.logMessageReceived += OnLogMessageReceived;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// After this, queued reports are shown only by an explicit FlushPendingPopups call,
        /// because the scene-load retry is detached.
        /// </summary>
        public static void Shutdown()
        {
            if (!_initialized)
                return;

            _initialized = false;
            Application.logMessageReceived -= OnLogMessageReceived;
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>
        /// For plugins that already wrap calls in try/catch and want a consistent overlay.
        /// </summary>
        public static bool HandleException(Exception ex, string context = null, Assembly callerHint = null)
        {
            // False tells the caller the exception was not handled here, either because it was
            // null or not a compatibility failure. True means a report was logged and a popup was
            // shown or queued.
            if (ex == null)
                return false;

            // Reflection can wrap the real failure in one or more TargetInvocationException
            // layers. Unwrapping lets a MissingMethodException thrown inside Invoke still be
            // classified. A wrapper with no inner exception stops the loop and is then rejected by
            // the type check.
            while (ex is TargetInvocationException tie && tie.InnerException != null)
                ex = tie.InnerException;

            if (!IsCompatibilityException(ex))
                return false;

            // Uses the same extraction as the log hook. When the message quotes the member, the
            // signature stored below equals what the hook computes for the same exception.
            string missingMember = ExtractMissingMemberText(ex.GetType().Name, ex.Message);
            // callerHint is used only when no stack frame belongs to an assembly outside WELLEBEX
            // and the excluded system, Unity, BepInEx, Harmony and Mono assemblies.
            ResolveModAndExpectedVersion(ex, callerHint, out string modName, out string expectedVersion);

            string expectedVersionLine = !string.IsNullOrEmpty(expectedVersion)
                ? $"  Expected WELLEBEX-Lib: {expectedVersion}\n"
                : string.Empty;

            // The log gets the full exception with its stack trace; the popup shows only the
            // summary.
            Plugin.Log.LogError(
                $"[WELLEBEXCrashHandler] Compatibility crash caught{(string.IsNullOrEmpty(context) ? "" : $" in {context}")}!\n" +
                $"  Mod: {modName}\n" +
                $"  Attempted Call: {missingMember}\n" +
                expectedVersionLine +
                $"  Installed WELLEBEX-Lib: v{PluginInfo.PLUGIN_VERSION}\n" +
                $"  Exception: {ex}");

            // This must be recorded before the popup, so the log callback for the same exception
            // is suppressed.
            _lastHandledFrame = Time.frameCount;
            _lastHandledSignature = missingMember;

            // The type name is taken after unwrapping, so the popup shows, for example,
            // MissingMethodException rather than TargetInvocationException.
            EnqueueOrShowPopup(new PendingCrashReport
            {
                ExceptionType = ex.GetType().Name,
                ModName = modName,
                MissingMember = missingMember,
                ExpectedVersion = expectedVersion,
                InstalledVersion = "v" + PluginInfo.PLUGIN_VERSION
            });

            return true;
        }

        /// <summary>
        /// Uses "is", so derived types count as well. MissingMethodException and
        /// MissingFieldException derive from MissingMemberException, and DllNotFoundException
        /// derives from TypeLoadException.
        /// </summary>
        private static bool IsCompatibilityException(Exception ex)
        {
            return ex is MissingMethodException
                || ex is MissingFieldException
                || ex is MissingMemberException
                || ex is TypeLoadException;
        }

        /// <summary>
        /// Handles compatibility exceptions that reach Unity's log without going through
        /// HandleException. The prefix test is ordinal and on the bare type name, so a condition
        /// that starts with a namespace-qualified name such as "System.MissingMethodException:" is
        /// not matched.
        /// </summary>
        private static void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Entries logged with any other LogType, such as Error, are ignored even if their text
            // mentions a missing member.
            if (type != LogType.Exception || string.IsNullOrEmpty(condition))
                return;

            bool isCompatibilityException = condition.StartsWith("MissingMethodException:", StringComparison.Ordinal)
                || condition.StartsWith("MissingFieldException:", StringComparison.Ordinal)
                || condition.StartsWith("MissingMemberException:", StringComparison.Ordinal)
                || condition.StartsWith("TypeLoadException:", StringComparison.Ordinal);

            if (!isCompatibilityException)
                return;

            // Only react when the exception likely touches WELLEBEX APIs (method signature may not mention "WELLEBEX").
            bool touchesWellebex = condition.IndexOf("WELLEBEX", StringComparison.OrdinalIgnoreCase) >= 0
                || (!string.IsNullOrEmpty(stackTrace) && stackTrace.IndexOf("WELLEBEX", StringComparison.OrdinalIgnoreCase) >= 0);

            if (!touchesWellebex)
                return;

            // Splits at the first colon. For example, "MissingFieldException: Field not found:
            // 'X.y'" gives the type "MissingFieldException" and the message "Field not found:
            // 'X.y'". The prefix check guarantees a colon after index 0. If the condition is just
            // "TypeLoadException:", the whole condition becomes the message, and with no quotes
            // the member text is "TypeLoadException:".
            int colonIndex = condition.IndexOf(':');
            string exceptionType = colonIndex > 0 ? condition.Substring(0, colonIndex).Trim() : "MissingMethodException";
            string message = colonIndex > 0 && colonIndex + 1 < condition.Length
                ? condition.Substring(colonIndex + 1).Trim()
                : condition;

            string missingMember = ExtractMissingMemberText(exceptionType, message);
            // The same member is reported only once, also when a mod's per-frame update logs it
            // again in later frames; another member in between lets it be reported again.
            if (string.Equals(_lastHandledSignature, missingMember, StringComparison.Ordinal))
                return;

            // Stored before the mod lookup and the popup, so entries for this member logged in
            // later frames are dropped by the check above.
            _lastHandledFrame = Time.frameCount;
            _lastHandledSignature = missingMember;

            // Only the stack trace text is available here, so the mod is found by name matching on
            // that text rather than by walking frames.
            ResolveModFromStackTraceString(stackTrace, out string modName, out string expectedVersion);

            EnqueueOrShowPopup(new PendingCrashReport
            {
                ExceptionType = exceptionType,
                ModName = modName,
                MissingMember = missingMember,
                ExpectedVersion = expectedVersion,
                InstalledVersion = "v" + PluginInfo.PLUGIN_VERSION
            });
        }

        /// <summary>
        /// Each scene load retries the queued reports. FlushPendingPopups returns early if the
        /// popup UI is still missing, which leaves the queue intact.
        /// </summary>
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            FlushPendingPopups();
        }

        /// <summary>
        /// Shows the popup at once only when both the InitUI instance and its PopupManager exist,
        /// the same test FlushPendingPopups uses. Otherwise the report is kept for a later flush.
        /// </summary>
        private static void EnqueueOrShowPopup(PendingCrashReport report)
        {
            if (StaticInstance<InitUI>.Instance != null && InitUI.PopupManager != null)
            {
                ShowCrashPopup(report);
                return;
            }

            _pendingReports.Enqueue(report);
        }

        /// <summary>
        /// Drains the whole queue in arrival order with one ShowCrashPopup call per report. If the
        /// UI is missing, it leaves every report in place.
        /// </summary>
        internal static void FlushPendingPopups()
        {
            if (StaticInstance<InitUI>.Instance == null || InitUI.PopupManager == null)
                return;

            while (_pendingReports.Count > 0)
            {
                ShowCrashPopup(_pendingReports.Dequeue());
            }
        }

        /// <summary>
        /// Builds a rich-text body with &lt;b&gt; and &lt;color&gt; tags. The expected-version line
        /// is omitted when no expected version was resolved.
        /// </summary>
        private static void ShowCrashPopup(PendingCrashReport report)
        {
            string expectedVersionLine = !string.IsNullOrEmpty(report.ExpectedVersion)
                ? $"<b>Expected WELLEBEX-Lib:</b> <color=#FF8A65>{report.ExpectedVersion}</color>\n"
                : string.Empty;

            string body =
                $"<b>Mod:</b> <color=#FFD54F>{report.ModName}</color>\n" +
                $"<b>Error:</b> <color=#EF5350>{report.ExceptionType}</color>\n" +
                $"<b>Tried to call missing API:</b>\n<color=#4FC3F7>{report.MissingMember}</color>\n\n" +
                expectedVersionLine +
                $"<b>Installed WELLEBEX-Lib:</b> <color=#81C784>{report.InstalledVersion}</color>";

            // Escape picks the secondary choice, so a stray Escape ignores the error instead of
            // quitting.
            WELLEBEXPopup.ShowConfirmation(
                title: "WELLEBEX-LIB CRASH",
                message: body,
                yesText: "Close Game",
                noText: "Ignore",
                onYes: () => Application.Quit(),
                onNo: null,
                yesButtonHex: "#EF5350",
                noButtonHex: "#455A64",
                dismissOnEscape: true,
                escapeChoice: PopupChoice.Secondary);
        }

        /// <summary>
        /// Returns the type name when there is no message. Only the first quoted part is taken, so
        /// "Could not load type 'Foo' from assembly 'Bar'" yields "Foo".
        /// </summary>
        private static string ExtractMissingMemberText(string exceptionTypeName, string message)
        {
            if (string.IsNullOrEmpty(message))
                return exceptionTypeName;

            // The first single-quoted part of the message is used, e.g. "Method not found: 'void
            // WELLEBEX.X.Foo()'" gives "void WELLEBEX.X.Foo()". With no quotes the whole message is used.
            var match = Regex.Match(message, @"'([^']+)'");
            if (match.Success && match.Groups.Count > 1)
                return match.Groups[1].Value.Trim();

            return message.Trim();
        }

        /// <summary>
        /// Blames the first frame's assembly that is not excluded. Frames start where the exception
        /// was thrown, so this is the assembly closest to the failing call. Precedence runs in this
        /// order: another mod's frame, then callerHint, then a WELLEBEX frame (only when there is
        /// no hint), then name matching on the trace text. For example, a trace with only WELLEBEX
        /// and UnityEngine frames blames the hint if one is given, and otherwise blames WELLEBEX
        /// itself.
        /// </summary>
        private static void ResolveModAndExpectedVersion(Exception ex, Assembly callerHint, out string modName, out string expectedVersion)
        {
            Assembly callerAssembly = null;
            Assembly wellebexAssembly = typeof(WELLEBEXCrashHandler).Assembly;

            // Any failure while reading frames is swallowed. callerAssembly then stays null, so
            // the hint or the text matching still applies.
            try
            {
                var trace = new StackTrace(ex, false);
                var frames = trace.GetFrames();
                if (frames != null)
                {
                    // The first pass skips WELLEBEX itself and framework assemblies, so the blame lands
                    // on the calling mod.
                    for (int i = 0; i < frames.Length; i++)
                    {
                        Assembly asm = frames[i].GetMethod()?.DeclaringType?.Assembly;
                        if (asm == null || asm == wellebexAssembly || IsSystemOrUnityAssembly(asm))
                            continue;

                        callerAssembly = asm;
                        break;
                    }

                    // The second pass allows WELLEBEX itself, for when no other mod appears in the
                    // trace and no caller hint was given.
                    if (callerAssembly == null && callerHint == null)
                    {
                        for (int i = 0; i < frames.Length; i++)
                        {
                            Assembly asm = frames[i].GetMethod()?.DeclaringType?.Assembly;
                            if (asm == null || IsSystemOrUnityAssembly(asm))
                                continue;

                            callerAssembly = asm;
                            break;
                        }
                    }
                }
            }
            catch
            {
            }

            if (callerAssembly == null && callerHint != null)
                callerAssembly = callerHint;

            if (callerAssembly != null)
            {
                FormatAssemblyInfo(callerAssembly, out modName, out expectedVersion);
                return;
            }

            // Reached only when no frame or hint gave an assembly.
            ResolveModFromStackTraceString(ex.StackTrace, out modName, out expectedVersion);
        }

        /// <summary>
        /// Picks the first loaded plugin, in PluginInfos enumeration order, whose assembly name or
        /// plugin-type namespace appears anywhere in the trace text, ignoring case. WELLEBEX and
        /// plugins without an instance are skipped. With no match or an empty trace, WELLEBEX
        /// itself is named and no expected version is given.
        /// </summary>
        private static void ResolveModFromStackTraceString(string stackTrace, out string modName, out string expectedVersion)
        {
            if (!string.IsNullOrEmpty(stackTrace) && Chainloader.PluginInfos != null)
            {
                foreach (var kvp in Chainloader.PluginInfos)
                {
                    BepInEx.PluginInfo info = kvp.Value;
                    if (info?.Instance == null)
                        continue;

                    Assembly asm = info.Instance.GetType().Assembly;
                    if (asm == typeof(WELLEBEXCrashHandler).Assembly)
                        continue;

                    string asmName = asm.GetName().Name;
                    string pluginNamespace = info.Instance.GetType().Namespace;
                    if ((!string.IsNullOrEmpty(asmName) && stackTrace.IndexOf(asmName, StringComparison.OrdinalIgnoreCase) >= 0)
                        || (!string.IsNullOrEmpty(pluginNamespace) && stackTrace.IndexOf(pluginNamespace, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        FormatPluginInfo(info, asm, out modName, out expectedVersion);
                        return;
                    }
                }
            }

            modName = "WELLEBEX-Lib (v" + PluginInfo.PLUGIN_VERSION + ")";
            expectedVersion = null;
        }

        private static void FormatAssemblyInfo(Assembly asm, out string modName, out string expectedVersion)
        {
            if (Chainloader.PluginInfos != null)
            {
                foreach (var kvp in Chainloader.PluginInfos)
                {
                    BepInEx.PluginInfo info = kvp.Value;
                    if (info?.Instance == null)
                        continue;

                    if (info.Instance.GetType().Assembly == asm)
                    {
                        FormatPluginInfo(info, asm, out modName, out expectedVersion);
                        return;
                    }
                }
            }

            AssemblyName asmName = asm.GetName();
            modName = asmName.Version != null ? $"{asmName.Name} (v{asmName.Version})" : asmName.Name;
            // Assemblies that are not BepInEx plugins fall back to the version of the WELLEBEX
            // reference they were compiled against.
            expectedVersion = GetReferencedWellebexVersion(asm);
        }

        /// <summary>
        /// Name and version come from the plugin metadata, falling back to the assembly's. The
        /// expected version is the first dependency on this library's GUID (case-insensitive) with
        /// a minimum above 0.0.0, shown as, for example, "v0.1.0+". If there is none, the
        /// compile-time reference is used. For WELLEBEX's own assembly the expected version is left
        /// null.
        /// </summary>
        private static void FormatPluginInfo(BepInEx.PluginInfo info, Assembly asm, out string modName, out string expectedVersion)
        {
            string name = info.Metadata != null ? info.Metadata.Name : asm.GetName().Name;
            string version = info.Metadata?.Version != null
                ? info.Metadata.Version.ToString()
                : asm.GetName().Version?.ToString();

            modName = !string.IsNullOrEmpty(version)
                ? $"{name} (v{version})"
                : name;

            if (info.Dependencies != null)
            {
                foreach (BepInDependency dependency in info.Dependencies)
                {
                    if (dependency == null)
                        continue;

                    if (!string.Equals(dependency.DependencyGUID, PluginInfo.PLUGIN_GUID, StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (dependency.MinimumVersion != null && dependency.MinimumVersion > new System.Version(0, 0, 0))
                    {
                        expectedVersion = $"v{dependency.MinimumVersion}+";
                        return;
                    }
                }
            }

            expectedVersion = asm != typeof(WELLEBEXCrashHandler).Assembly
                ? GetReferencedWellebexVersion(asm)
                : null;
        }

        private static string GetReferencedWellebexVersion(Assembly asm)
        {
            if (asm == null)
                return null;

            try
            {
                AssemblyName[] references = asm.GetReferencedAssemblies();
                for (int i = 0; i < references.Length; i++)
                {
                    AssemblyName reference = references[i];
                    if (!string.Equals(reference.Name, "WELLEBEX-Lib", StringComparison.OrdinalIgnoreCase) &&
                        !string.Equals(reference.Name, "WELLEBEX", StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (reference.Version != null && reference.Version > new System.Version(0, 0, 0, 0))
                        return $"v{reference.Version.ToString(3)}";
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Ordinal, case-sensitive prefix test. For example, "System.Core", "Unity.TextMeshPro" and
        /// "BepInEx.Preloader" are all excluded from blame. The WELLEBEX assembly is excluded
        /// separately by the callers.
        /// </summary>
        private static bool IsSystemOrUnityAssembly(Assembly asm)
        {
            string name = asm.GetName().Name ?? string.Empty;
            return name.StartsWith("System", StringComparison.Ordinal)
                || name.StartsWith("mscorlib", StringComparison.Ordinal)
                || name.StartsWith("netstandard", StringComparison.Ordinal)
                || name.StartsWith("UnityEngine", StringComparison.Ordinal)
                || name.StartsWith("Unity.", StringComparison.Ordinal)
                || name.StartsWith("BepInEx", StringComparison.Ordinal)
                || name.StartsWith("0Harmony", StringComparison.Ordinal)
                || name.StartsWith("Mono.", StringComparison.Ordinal);
        }
    }
}
