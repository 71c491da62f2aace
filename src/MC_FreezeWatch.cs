/*
 * Runs a background thread that checks, every 250 ms, a frame counter that Update and LateUpdate
 * keep bumping. When the counter stays the same for four seconds, the thread suspends the main
 * thread, reads its instruction and stack pointers, copies up to 512 KB of its stack and resumes
 * it. It then resolves the instruction pointer, and stack words that sit just after a call
 * instruction, to a module offset or a Mono method name. Freeze samples go to a freeze_ file until
 * the counter moves, and a note naming that file is handed back to the main thread to log.
 * SampleSlowFrames queues sixteen samples taken on the same loop while the game runs, then ranks
 * the C# methods seen. Install must run on the main thread, since it opens the calling thread and
 * reads its stack limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarneNo
{
    /// <summary>
    /// Watches the main thread from a thread of its own. A few times a second, if a frame has not finished
    /// for four seconds, it suspends that one thread, copies its registers and the top of its stack, and
    /// resumes it; then it writes down the native frames and the managed methods the stack points into.
    /// Later samples come at growing intervals, so the file ends with where it is stuck now rather than
    /// where it started.
    /// </summary>
    public class MC_FreezeWatch : MonoBehaviour
    {
        const uint THREAD_ACCESS = 0x0002 | 0x0008 | 0x0040;       // THREAD_SUSPEND_RESUME | THREAD_GET_CONTEXT | THREAD_QUERY_INFORMATION
        const uint CONTEXT_CONTROL = 0x100001;                     // AMD64 only
        const int ContextSize = 1232, RipOffset = 248, RspOffset = 152;
        const int StackCopy = 512 * 1024;                          // how much of the stack is copied, most recent first
        const float FreezeSeconds = 4f;
        const int MaxSamples = 8;
        /// <summary>
        /// Number of samples one SampleSlowFrames request asks for; the watcher takes one per 250
        /// ms pass, so a run spans about four seconds.
        /// </summary>
        const int SlowSamples = 16;

        [StructLayout(LayoutKind.Sequential)]
        struct MemoryInfo { public IntPtr BaseAddress, AllocationBase; public uint AllocationProtect; public IntPtr RegionSize; public uint State, Protect, Type; }

        [DllImport("kernel32.dll")] static extern uint GetCurrentThreadId();
        [DllImport("kernel32.dll")] static extern IntPtr OpenThread(uint access, bool inherit, uint threadId);
        [DllImport("kernel32.dll")] static extern uint SuspendThread(IntPtr thread);
        [DllImport("kernel32.dll")] static extern uint ResumeThread(IntPtr thread);
        [DllImport("kernel32.dll")] static extern bool GetThreadContext(IntPtr thread, IntPtr context);
        [DllImport("kernel32.dll")] static extern void GetCurrentThreadStackLimits(out IntPtr low, out IntPtr high);
        [DllImport("kernel32.dll")] static extern IntPtr VirtualQuery(IntPtr address, out MemoryInfo info, IntPtr length);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] static extern bool GetModuleHandleExW(uint flags, IntPtr address, out IntPtr module);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] static extern uint GetModuleFileNameW(IntPtr module, StringBuilder name, int size);
        [DllImport("mono-2.0-bdwgc.dll")] static extern IntPtr mono_domain_get();
        [DllImport("mono-2.0-bdwgc.dll")] static extern IntPtr mono_jit_info_table_find(IntPtr domain, IntPtr address);
        [DllImport("mono-2.0-bdwgc.dll")] static extern IntPtr mono_jit_info_get_method(IntPtr info);
        [DllImport("mono-2.0-bdwgc.dll")] static extern IntPtr mono_method_full_name(IntPtr method, int signature);
        [DllImport("mono-2.0-bdwgc.dll")] static extern void mono_free(IntPtr p);

        static MC_FreezeWatch instance;
        static Thread watcher;
        /// <summary>
        /// Set once by Install: the opened main-thread handle, the top of its stack, and the raw
        /// and 16-byte-aligned CONTEXT buffers; Sample reads all four from the watcher thread.
        /// </summary>
        static IntPtr mainThread, stackHigh, contextMemory, context;
        /// <summary>
        /// Scratch copy of the main thread's stack, reused by every sample; Sample only reads the
        /// bytes copied in that pass.
        /// </summary>
        static readonly byte[] stack = new byte[StackCopy];
        /// <summary>
        /// Caches file names by module base address so Describe calls GetModuleFileNameW once per
        /// module.
        /// </summary>
        static readonly Dictionary<long, string> names = new Dictionary<long, string>();
        /// <summary>
        /// Heartbeat: Update and LateUpdate store Time.frameCount here, and the watcher treats a
        /// value that stays the same as a stuck frame.
        /// </summary>
        static volatile int frame;
        static volatile bool focused = true, running;
        static volatile string scene = ""; public static volatile string Doing = "";
        /// <summary>
        /// Message from the watcher for Update to log on the main thread; it is cleared once
        /// logged.
        /// </summary>
        static volatile string pendingNote;
        /// <summary>
        /// Samples still owed to the current slow-frame run; zero means no run. SampleSlowFrames
        /// sets it last, so the path and reason are in place before the watcher acts.
        /// </summary>
        static volatile int slowWanted;
        static volatile string slowRequestPath, slowRequestReason;
        /// <summary>
        /// State of the run being written, used by SlowSample on the watcher thread: the open file,
        /// samples taken so far, and per-method counts for the innermost C# method and for methods
        /// anywhere on the stack.
        /// </summary>
        static StreamWriter slowReport;
        static int slowTaken;
        /// <summary>
        /// Starts far in the past so the first request is not held back by the one-minute spacing.
        /// </summary>
        static float lastSlowRequest = -999f;
        static readonly Dictionary<string, int> slowInner = new Dictionary<string, int>();
        static readonly Dictionary<string, int> slowAny = new Dictionary<string, int>();

        public static void Install()
        {
            // Installs at most once, and only in a 64-bit Windows player, which the AMD64 CONTEXT
            // offsets above need.
            if (instance != null || Application.platform != RuntimePlatform.WindowsPlayer || IntPtr.Size != 8) return;
            try
            {
                // Opens the calling thread, so Install must be called from the main thread; the
                // handle is kept for every later sample.
                mainThread = OpenThread(THREAD_ACCESS, false, GetCurrentThreadId());
                if (mainThread == IntPtr.Zero) { Debug.LogWarning("UC++ : freeze watch unavailable (could not open the main thread)"); return; }
                IntPtr low; GetCurrentThreadStackLimits(out low, out stackHigh);   // a Windows thread's stack lives in [low, high): the guard page sits just under low
                contextMemory = Marshal.AllocHGlobal(ContextSize + 16);
                // Rounding up: a block at ...1008 gives context at ...1010, and the 16 spare bytes
                // keep the aligned ContextSize bytes inside the allocation.
                context = new IntPtr((contextMemory.ToInt64() + 15) & ~(long)15);  // CONTEXT wants 16-byte alignment. The buffers live as long as the game.

                // A hidden GameObject that survives scene loads carries the component, so Update
                // keeps feeding the heartbeat across scenes.
                var host = new GameObject("UC++ FreezeWatch");
                UnityEngine.Object.DontDestroyOnLoad(host);
                host.hideFlags = HideFlags.HideAndDontSave;
                instance = host.AddComponent<MC_FreezeWatch>();
                scene = SceneManager.GetActiveScene().name;
                // The scene name is kept in a volatile field so the watcher thread can put it in
                // reports without calling Unity.
                SceneManager.sceneLoaded += (s, m) => scene = s.name;
                // Clearing running ends the watcher's loop on its next pass, which then disposes
                // any open freeze report.
                Application.quitting += () => running = false;

                running = true;
                // A background thread, so it does not keep the process alive at exit.
                watcher = new Thread(Watch) { IsBackground = true, Name = "UC++ freeze watch" };
                watcher.Start();
                MC_Log.Info("UC++ : freeze watch on (a frame stuck for " + FreezeSeconds + " s or more is written to UCpp_Reports/freeze_*.log, next to the BepInEx folder)");
            }
            catch (Exception e) { Debug.LogWarning("UC++ : freeze watch unavailable: " + e.Message); }
        }

        /// <summary>
        /// Asks the watcher for a run of closely spaced samples of the main thread while the game keeps running:
        /// each one gets a timestamp and is written as it is taken, and a summary at the end ranks the methods
        /// that kept turning up. Returns the file the samples will go to, or null when a run is already being
        /// taken or one was asked for less than a minute ago.
        /// </summary>
        public static string SampleSlowFrames(string reason)
        {
            // Refused when not installed, when a run still owes samples, or within 60 s of the
            // last accepted request; a request at 100 s blocks any others until 160 s.
            if (instance == null || !running || slowWanted > 0 || Time.unscaledTime - lastSlowRequest < 60f) return null;
            lastSlowRequest = Time.unscaledTime;
            var path = Path.Combine(MC_InputTrace.Folder, "fpsdrop_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
            slowRequestPath = path;
            slowRequestReason = reason + (Application.isFocused ? "" : " (the game was NOT focused)") + ", scene " + scene;
            slowWanted = SlowSamples;
            return path;
        }
        /// <summary>
        /// Takes one sample of a slow-frame run per call from the watcher. The first call opens the
        /// file and resets the counts, and the call that brings slowWanted to zero writes the two
        /// rankings and closes the file.
        /// </summary>
        static void SlowSample()
        {
            if (slowReport == null)
            {
                Directory.CreateDirectory(MC_InputTrace.Folder);
                slowReport = new StreamWriter(new FileStream(slowRequestPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8) { AutoFlush = true };
                slowTaken = 0; slowInner.Clear(); slowAny.Clear();
                Write(slowReport, "UC++ slow-frame report: " + slowRequestReason);
                Write(slowReport, "The game kept running; each sample is a snapshot of the main thread's stack (innermost first, a stack scan, so a few lines can be stale). The summary at the end counts how often each C# method turned up.");
            }
            slowTaken++;
            Write(slowReport, "");
            Write(slowReport, "---- sample " + slowTaken + ", frame " + frame);
            var methods = new List<string>();
            Sample(slowReport, methods);
            // methods[0] is the innermost C# method of the sample: the instruction pointer if it
            // is in C#, otherwise the first C# return address found.
            if (methods.Count > 0) Count(slowInner, methods[0]);
            // The set counts a method at most once per sample, so a recursive method cannot score
            // more than the number of samples.
            foreach (var m in new HashSet<string>(methods)) Count(slowAny, m);
            if (--slowWanted <= 0)
            {
                Write(slowReport, ""); Write(slowReport, "==== innermost C# method, in how many of " + slowTaken + " samples"); WriteCounts(slowReport, slowInner, 15);
                Write(slowReport, "==== C# methods anywhere on the stack, in how many of " + slowTaken + " samples"); WriteCounts(slowReport, slowAny, 30);
                slowReport.Dispose(); slowReport = null;
            }
        }
        /// <summary>
        /// A missing key leaves n at 0, so the first count stores 1.
        /// </summary>
        static void Count(Dictionary<string, int> counts, string key) { int n; counts.TryGetValue(key, out n); counts[key] = n + 1; }
        static void WriteCounts(StreamWriter w, Dictionary<string, int> counts, int max)
        {
            var ranked = new List<KeyValuePair<string, int>>(counts);
            // Highest count first; List.Sort is not stable, so methods with equal counts come out
            // in no fixed order.
            ranked.Sort((a, b) => b.Value.CompareTo(a.Value));
            // Counts are padded to three characters, so 7 prints as two spaces and 7, and columns
            // line up.
            for (int i = 0; i < Math.Min(max, ranked.Count); i++) Write(w, ranked[i].Value.ToString().PadLeft(3) + "  " + ranked[i].Key);
        }

        /// <summary>
        /// Runs on the main thread: refreshes the heartbeat and focus flag, and logs any note left
        /// by the watcher, clearing it first so it is logged once.
        /// </summary>
        void Update() { frame = Time.frameCount; focused = Application.isFocused; string m = pendingNote; if (m != null) { pendingNote = null; Debug.LogWarning(m); } }
        void LateUpdate() { frame = Time.frameCount; }

        /// <summary>
        /// Loop of the watcher thread. seen and since hold the last frame number and when it was
        /// first seen; next counts freeze samples; limit is how long the frame must be stuck before
        /// the next one.
        /// </summary>
        static void Watch()
        {
            int seen = frame; DateTime since = DateTime.UtcNow;
            int next = 0; float limit = FreezeSeconds; const int MaxSamples = 8;
            StreamWriter report = null; string path = null;
            while (running)
            {
                Thread.Sleep(250);
                try
                {
                    // Slow-frame samples wait while a freeze report is open, so the two never
                    // sample at once; a failure abandons the run and closes its file.
                    if (slowWanted > 0 && report == null) { try { SlowSample(); } catch (Exception ex) { slowWanted = 0; slowReport?.Dispose(); slowReport = null; } }
                    int now = frame; var t = DateTime.UtcNow;
                    // A new frame number ends any freeze: the report gets the total stuck time and
                    // is closed, a note for the main thread names the file, and the timing and
                    // sample schedule restart.
                    if (now != seen)
                    {
                        if (report != null) { var took = (t - since).TotalSeconds; Write(report, "frame " + now + ": the game moved again after " + took.ToString("0.0") + " s"); report.Dispose(); report = null; pendingNote = "UC++ : the game froze for " + took.ToString("0.0") + " s; where it was stuck is in " + path; }
                        seen = now; since = t; next = 0; limit = FreezeSeconds; continue;
                    }
                    float stuck = (float)(t - since).TotalSeconds;
                    // After eight samples the watcher only waits for the frame to move.
                    if (stuck < limit || next >= MaxSamples) continue;
                    if (report == null)
                    {
                        path = Path.Combine(MC_InputTrace.Folder, "freeze_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
                        Directory.CreateDirectory(MC_InputTrace.Folder);
                        // WriteThrough and AutoFlush put each line on disk as it is written, so
                        // lines already written are kept even if the process ends during the
                        // freeze.
                        report = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite, 4096, FileOptions.WriteThrough), Encoding.UTF8) { AutoFlush = true };
                        Write(report, "UC++ freeze report: frame " + now + " has not finished. Scene " + scene + (focused ? "" : " (the game was NOT focused: Unity may simply be paused)") + (string.IsNullOrEmpty(Doing) ? "" : ", UC++ was doing: " + Doing));
                        Write(report, "Each sample lists what the main thread's stack points into, innermost first. Lines marked 'C#' are game or mod methods.");
                    }
                    next++;
                    // Samples come at about 4, 8 and 15 s stuck, then 15 s after each one: a
                    // sample at 15.2 s sets the next limit to 30.2, then about 45, until eight are
                    // taken.
                    limit = stuck < 8 ? 8 : (stuck < 15 ? 15 : stuck + 15);
                    Write(report, ""); Write(report, "---- sample " + next + ", stuck " + stuck.ToString("0.0") + " s");
                    Sample(report);
                }
                catch (Exception e) { try { if (report != null) Write(report, "sample failed: " + e.Message); } catch (Exception) { } }
            }
            // Reached once running is cleared.
            report?.Dispose();
        }

        /// <summary>One pass over the main thread: what it is executing, and the return addresses on top of its stack.</summary>
        static void Sample(StreamWriter report, List<string> methods = null)
        {
            long rip = 0, rsp = 0; int copied = 0; bool got = false;
            // SuspendThread returns (DWORD)-1 on failure, which is uint.MaxValue here; nothing is
            // read then.
            if (SuspendThread(mainThread) == uint.MaxValue) { Write(report, "could not pause the main thread"); return; }
            // Only the register read and stack copy happen while the thread is suspended; the
            // finally resumes it even when the register read fails and the method returns early.
            try
            {
                Marshal.WriteInt32(context, /*ContextFlags*/ 48, (int)CONTEXT_CONTROL);
                got = GetThreadContext(mainThread, context);
                if (!got) return;
                rip = Marshal.ReadInt64(context, RipOffset);
                rsp = Marshal.ReadInt64(context, RspOffset);
                // Copies from rsp up to the stack top, at most 512 KB, rounded down to whole
                // 8-byte words: with rsp 0x1234 bytes below the top, 0x1230 bytes are copied; an
                // rsp above the top gives 0.
                copied = (int)Math.Max(0, Math.Min(StackCopy, stackHigh.ToInt64() - rsp)) & ~7;
                if (copied > 0) Marshal.Copy(new IntPtr(rsp), stack, 0, copied);
            }
            finally { ResumeThread(mainThread); if (!got) Write(report, "could not read the main thread's registers"); }

            // Name lookups run after resuming and work on the copied words, so the main thread is
            // paused only for the copy.
            string where = Describe(new IntPtr(rip));
            Write(report, "at   " + where);
            if (methods != null && where.StartsWith("C# ")) methods.Add(where.Substring(3));

            int printed = 0; string last = null;
            // Steps through the copy one word at a time, innermost first, and stops after 60
            // printed lines.
            for (int i = 0; i + 8 <= copied && printed < 60; i += 8)
            {
                var p = new IntPtr(BitConverter.ToInt64(stack, i));
                if (!LooksLikeReturn(p)) continue;
                string sym = Describe(p);
                if (sym == last) continue;             // a recursive method would otherwise fill the whole page
                last = sym; printed++;
                Write(report, "from " + sym);
                // Mono wrapper frames are printed but left out of the method counts.
                if (methods != null && sym.StartsWith("C# ") && !sym.StartsWith("C# (wrapper")) methods.Add(sym.Substring(3));
            }
        }

        /// <summary>A stack word is a return address if the bytes just under it are a call: E8 rel32, or FF /2, optionally behind a REX prefix.</summary>
        static bool LooksLikeReturn(IntPtr p)
        {
            long a = p.ToInt64();
            // Cheap range test before any memory query: values below 0x10000 or above
            // 0x7FFFFFFFFFFF are not taken as code addresses.
            if (a < 0x10000 || a > 0x7FFFFFFFFFFF) return false;
            MemoryInfo mi;
            // Queries the page holding a-7, the lowest byte any call form below reads. Together
            // with the region-end test, this keeps all reads from a-7 to a-1 inside one queried
            // region.
            if (VirtualQuery(new IntPtr(a - 7), out mi, new IntPtr(Marshal.SizeOf(typeof(MemoryInfo)))) == IntPtr.Zero) return false;
            // Requires committed memory (state 0x1000) with an executable protection bit (0xF0
            // mask) and no guard flag (0x100).
            if (mi.State != 0x1000 || (mi.Protect & 0xF0) == 0 || (mi.Protect & 0x100) != 0) return false;
            if (mi.BaseAddress.ToInt64() + mi.RegionSize.ToInt64() < a) return false;   // the bytes cross a region
            const uint CALL = 0xE8;
            // A direct call is E8 plus a 4-byte offset, so its opcode sits 5 bytes before the
            // return address.
            if (Marshal.ReadByte(new IntPtr(a - 5)) == CALL) return true;
            // An indirect FF call is 2 to 7 bytes long depending on its addressing, and bits 3-5
            // of the byte after FF must be 2. With a REX prefix (0x40-0x4F) in front, FF sits one
            // byte later, hence n of at least 3.
            for (int n = 2; n <= 7; n++)
            {
                byte op = Marshal.ReadByte(new IntPtr(a - n));
                if (op == 0xFF && ((Marshal.ReadByte(new IntPtr(a - n + 1)) >> 3) & 7) == 2) return true;   // an indirect call, optionally behind a REX prefix
                if (n >= 3 && op >= 0x40 && op <= 0x4F && Marshal.ReadByte(new IntPtr(a - n + 1)) == 0xFF && ((Marshal.ReadByte(new IntPtr(a - n + 2)) >> 3) & 7) == 2) return true;
            }
            return false;
        }

        /// <summary>
        /// Names a code address as a loaded module plus offset, else as the Mono JIT method
        /// containing it, else as the raw address. An address 0x5678 past a module's base prints as
        /// that module's file name and +0x5678.
        /// </summary>
        static string Describe(IntPtr p)
        {
            IntPtr module;
            // Flags 6 look up the module from an address without changing its reference count, so
            // the handle needs no release.
            if (GetModuleHandleExW(6, p, out module) && module != IntPtr.Zero)
            {
                string file;
                if (!names.TryGetValue(module.ToInt64(), out file)) { var sb = new StringBuilder(260); GetModuleFileNameW(module, sb, 260); file = Path.GetFileName(sb.ToString()); names[module.ToInt64()] = file; }
                return file + "+0x" + (p.ToInt64() - module.ToInt64()).ToString("X");
            }
            try
            {
                // Addresses outside any module go to Mono's JIT table for the current domain; an
                // exception from that lookup falls through to the raw address.
                var jit = mono_jit_info_table_find(mono_domain_get(), p);
                if (jit != IntPtr.Zero)
                {
                    var method = mono_jit_info_get_method(jit);
                    // Signature flag 1 asks for the full name with its parameter list; Mono
                    // allocated the string, so it is freed after copying.
                    if (method != IntPtr.Zero) { var name = mono_method_full_name(method, 1); var s = Marshal.PtrToStringAnsi(name); mono_free(name); return "C# " + s; }
                    return "C# (unnamed jit code)";
                }
            }
            catch (Exception) { }
            return "0x" + p.ToInt64().ToString("X") + " (unknown code)";
        }

        /// <summary>
        /// Every line starts with local time to the millisecond, which is how slow-frame samples
        /// get their timestamps.
        /// </summary>
        static void Write(StreamWriter w, string text) { w.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + "  " + text); }
    }
}
