/*
 * Records which constraints UIKit's layout engine breaks and flags the matching designer model
 * objects. A static constructor swizzles the engine's will-break-constraint callback on UIView and
 * UIWindow, and the hook records each conflicting constraint into the most recently constructed
 * instance. When the hook is unavailable or fails to record, ParseLogsIfNecessary reads UIKit
 * messages from the Apple System Log since construction and parses the constraint lists in them.
 * MatchConflictsWithModel then resolves each conflict to a Constraint or ProxiedView under a model
 * root, caching handle lookups. The expected order is: construct, let layout run,
 * ParseLogsIfNecessary, then MatchConflictsWithModel.
 */
using System;
using ObjCRuntime;
using System.Collections.Generic;
using UIKit;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Foundation;

namespace MonoTouch.Design.Server
{
	public class ConstraintModelMatcher
	{
		/// <summary>
		/// True if swizzling succeeded on at least one of the two classes; when false, conflicts
		/// can only come from the system log.
		/// </summary>
		static bool canSwizzle;

		static ConstraintModelMatcher ()
		{
		    var selector = Selector.GetHandle("engine:willBreakConstraint:dueToMutuallyExclusiveConstraints:");
			// Combined with |=, so success on either class is enough.
			canSwizzle |= new Class ("UIView").SwizzleInstanceMethod (
				selector, SwizzledConstraintConflictLogger);
			canSwizzle |= new Class ("UIWindow").SwizzleInstanceMethod (
				selector, SwizzledConstraintConflictLogger);

			if (!canSwizzle)
			    LoggingService.LogWarning("Unable to swizzle engine:willBreakConstraint:dueToMutuallyExclusiveConstraints: - falling back to ASL");
		}
		
		/// <summary>
		/// Maps native view handles to model views; filled as a side effect of FindProxiedView
		/// walks so later lookups can skip the tree walk.
		/// </summary>
		readonly Dictionary<long, ProxiedView> handleViewCache = new Dictionary<long, ProxiedView> ();
		/// <summary>
		/// Maps native constraint handles to the model constraint found for them, or to null when
		/// none matched, so each handle is searched once.
		/// </summary>
		readonly Dictionary<long, Constraint> handleConstraintCache = new Dictionary<long, Constraint> ();
		/// <summary>
		/// Filled by the swizzled hook and by log parsing, read by MatchConflictsWithModel; nothing
		/// clears it.
		/// </summary>
		readonly List<ConflictingConstraint> conflicts = new List<ConflictingConstraint> ();

		public ConstraintModelMatcher ()
		{
            // startTime bounds the log search to messages after this instance was created;
            // registering as current makes this instance the target of the static hook, replacing
            // any earlier one.
            startTime = DateTime.Now;
		    current = this;
		}

		/// <summary>
		/// Shared between the static hook and instances; only the last constructed instance
		/// receives hook-recorded conflicts.
		/// </summary>
		static ConstraintModelMatcher current;

	    /// <summary>
	    /// Replaces the engine method; original is the previous implementation, which this hook
	    /// invokes only when recording does not succeed.
	    /// </summary>
	    static void SwizzledConstraintConflictLogger (
	        IMP3 original, IntPtr id, IntPtr sel, IntPtr engine, IntPtr brokenConstraint, IntPtr conflictingConstraints)
	    {
	        try
	        {
	            var conflictsArray = ObjCRuntime.Runtime.GetNSObject (conflictingConstraints) as NSArray;
	            if (conflictsArray != null && current != null)
	            {
                    // Reused across iterations and cleared after each constraint, so every
                    // recorded conflict gets only its own items' handles.
                    var hintViewIds = new List<long> ();
	                for (nuint i = 0; i < conflictsArray.Count; ++i)
	                {
                        var c = conflictsArray.GetItem<NSLayoutConstraint>(i);

                        // The native class name decides Layout versus AutoresizingMask; the handle
                        // is later used to find the matching proxied constraint.
                        var constraint = new ConflictingConstraint(c.GetNativeClass().Name, c.Handle.ToRawInt64());
                        // Each constraint contributes at most two hint ids, from its first and
                        // second items; a constraint with only a first item yields one id, which
                        // MatchAutoresizingMaskConflictWithModel then uses directly.
                        if (c.FirstItem != null) {
                            hintViewIds.Add (c.FirstItem.Handle.ToRawInt64 ());
                        }
                        if (c.SecondItem != null) {
                            hintViewIds.Add (c.SecondItem.Handle.ToRawInt64 ());
                        }

                        constraint.HintViewIds = hintViewIds.ToArray ();
                        current.conflicts.Add (constraint);
                        hintViewIds.Clear ();
	                }

	                // Returning here means the original implementation does not run for conflicts
	                // recorded by the hook.
	                return;
	            }

                LoggingService.LogWarning("Unable to record conflicting constraint in SwizzledConstraintConflictLogger (falling back to ASL)");
	        }
	        catch (Exception ex)
	        {
                LoggingService.LogWarning("Unable to record conflicting constraint in SwizzledConstraintConflictLogger (falling back to ASL): {0}", ex);
	        }

        // Reached when there is no array, no current instance, or an exception; needsAslParse
        // makes ParseLogsIfNecessary read the system log even though the hook is installed, and
        // the original implementation still runs.
        if (current != null)
            current.needsAslParse = true;

	        // got to this point, the logging failed, just invoke original
	        original(id, sel, engine, brokenConstraint, conflictingConstraints);
	    }

		public void ParseLogsIfNecessary ()
		{
            // With a working hook that recorded everything, the log is not read at all.
            if (canSwizzle && !needsAslParse)
                return;

			var logs = GetConstraintLogLines (startTime);
			
			// Each log message is one array of lines; ExtractConstraintDefinitions pulls the
			// constraint descriptions out and each is parsed into a ConflictingConstraint. A
			// description that fails to parse is logged and skipped so the rest are still
			// recorded.
			foreach (var lines in logs) {
				var constraints = ExtractConstraintDefinitions (lines);
			    foreach (var c in constraints) {
                    try {
						conflicts.Add (ConstraintEngineOutputParser.ParseLine (new StringReader (c)));
					} catch (ConstraintEngineOutputParser.ParseException ex) {
						LoggingService.LogWarning ("A constraint failure couldn't be parsed correctly: \"{0}\". Reason: {1}", c, ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// A null root is ignored. An exception from any conflict stops matching of the remaining
		/// ones and is attached to the root through SetError.
		/// </summary>
		public void MatchConflictsWithModel (ModelObject root)
		{
            if (root == null)
                return;

			try {
				foreach (var conflict in conflicts)
					MatchConflictWithModel (root, conflict);
			} catch (Exception ex) {
				root.SetError (ex);
			}
		}

		void MatchConflictWithModel (ModelObject root, ConflictingConstraint conflict)
		{
			// Unknown kinds are dropped silently; the default branch throws only for a value
			// outside the enum.
			switch (conflict.ConstraintType) {
			case ConflictingConstraint.Type.AutoresizingMask:
				MatchAutoresizingMaskConflictWithModel (root, conflict);
				break;
			case ConflictingConstraint.Type.Layout:
				MatchLayoutConflictWithModel (root, conflict);
				break;
			case ConflictingConstraint.Type.Unknown:
				break;
			default:
				throw new NotImplementedException ();
			}
		}

		/// <summary>
		/// With exactly one hint id, that handle is looked up in the cache and then by walking the
		/// tree. With zero or several ids, the first hint view that translates autoresizing masks
		/// into constraints wins: given a superview id and a subview id where only the subview
		/// translates its mask, the subview is chosen. No match only logs a warning.
		/// </summary>
		void MatchAutoresizingMaskConflictWithModel (ModelObject root, ConflictingConstraint conflict)
		{
			long handle = 0;
			ProxiedView view = null;
			if (conflict.HintViewIds.Length == 1) {
				handle = conflict.HintViewIds[0];
			} else {
				foreach (var viewId in conflict.HintViewIds) {
					ProxiedView v = null;
					if (!handleViewCache.TryGetValue (viewId, out v))
						v = FindProxiedView (root, viewId);

					if (v != null && v.TranslatesAutoresizingMaskIntoConstraints) {
						view = v;
						break;
					}
				}
			}

			// handle stays 0 in the multi-id branch, so this lookup runs only in the single-id
			// case.
			if (handle != 0 && !handleViewCache.TryGetValue (handle, out view)) {
				view = FindProxiedView (root, handle);
			}

			if (view == null)
				LoggingService.LogWarning ("Couldn't match autoresizing mask constraint conflict with a view: {0}", conflict);
			else
				view.AutoresizingMaskConflictWithConstraints = true;
		}

		void MatchLayoutConflictWithModel (ModelObject root, ConflictingConstraint conflict)
		{
			Constraint constraint = null;
			// A handle already cached, even as null, is skipped entirely, so each constraint is
			// flagged at most once across calls.
			if (!handleConstraintCache.TryGetValue (conflict.ConstraintHandle, out constraint)) {
				// Turns the raw handle back into the managed NSLayoutConstraint wrapper so it can
				// be compared with each model constraint's ProxiedObject.
				var nc = (UIKit.NSLayoutConstraint)ObjCRuntime.Runtime.GetNSObject (new IntPtr (conflict.ConstraintHandle));
				constraint = root.WalkChildren ()
				                  .OfType<Constraint> ()
				                  .FirstOrDefault (c => c.ProxiedObject == nc);
				                  
				if (constraint == null)
					LoggingService.LogWarning ("Unable to find proxied constraint for {0}", conflict);
				else
					constraint.IsConflicting = true;

				// Stored even when the search found nothing, so a failed search is not repeated
				// for the same handle.
				handleConstraintCache[conflict.ConstraintHandle] = constraint;
			}
		}

		/// <summary>
		/// Walks model descendants in order, recording each visited view's native handle in
		/// handleViewCache, and stops at the first view whose handle matches; views after the match
		/// stay uncached.
		/// </summary>
		ProxiedView FindProxiedView (ModelObject root, long nativeHandle)
		{
			var views = root.WalkChildren ().OfType<ProxiedView> ();
			foreach (var v in views) {
				if (!(v.ProxiedObject is UIView))
					return null;

				long handle = ((UIView)v.ProxiedObject).Handle.ToRawInt64 ();
				handleViewCache[handle] = v;
				if (handle == nativeHandle)
					return v;
			}
			return null;
		}
		
		// BEGIN ASL Parsing Implementation/Hack

        DateTime startTime;
        bool needsAslParse;

	    /// <summary>
	    /// Each element is one constraint-engine message split on newlines with empty lines
	    /// removed; ToArray enumerates GetLogLines fully, so its finally block frees the native
	    /// search before this returns.
	    /// </summary>
	    static string[][] GetConstraintLogLines(DateTime after)
	    {
            // get constraint engine messages from ASL
	        return Asl.GetLogLines(after)
	                     .Where(ConstraintEngineOutputParser.IsConstraintEngineOutputLog)
                         .Select(l => l.Split (new [] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                         .ToArray();
	    }

	    /// <summary>
	    /// Yields the entries between a trimmed line that is exactly "(" and the first trimmed line
	    /// that is exactly ")". Lines before "(" are ignored, and since the start check follows the
	    /// yield, the "(" line itself is never yielded.
	    /// </summary>
	    static IEnumerable<string> ExtractConstraintDefinitions(string[] lines)
	    {
			bool foundStartToken = false;
			foreach (var line in lines) {
				var trim = line.Trim ();
				if (trim == ")")
					break;

				if (foundStartToken) {
					// Strips one leading quote and a trailing quote or quote plus comma: for the
					// six-character line made of a quote, abc, a quote and a comma, offset is 1
					// and length is 6 - 1 - 2 = 3, yielding abc.
					int offset = trim.StartsWith ("\"") ? 1 : 0;
					int trimLength = trim.Length - offset -
						(trim.EndsWith ("\"" + ",") ? 2 : trim.EndsWith ("\"") ? 1 : 0);
					yield return trim.Substring (offset, trimLength);
				}

				if (trim == "(")
					foundStartToken = true;
			}
		}
	}

	/// <summary>
	/// Reads messages from the Apple System Log through the asl functions in libSystem.
	/// </summary>
	public static class Asl
	{
        private const string Library = "libSystem.dylib";

        // ASL Message structure keys
        private const string AslKeyTime = "Time";
        private const string AslKeyTimeNsec = "TimeNanoSec";
        private const string AslKeyHost = "Host";
        private const string AslKeySender = "Sender";
        private const string AslKeyPid = "PID";
        private const string AslKeyMsg = "Message";
        private const string AslKeyMsgId = "ASLMessageID";
        private const string AslKeyRefPid = "RefPID";
        private const string AslKeyRefProc = "RefProc";
        private const string AslKeyAuxiliaryTitle = "ASLAuxTitle";

        /// <summary>
        /// Shared across all calls: accepted message ids advance it and ids not greater than it are
        /// skipped, so a message is returned at most once per process even if a later search covers
        /// the same time range.
        /// </summary>
        static string lastMessageId = null;

		[Flags]
		enum AslOperator : uint
		{
			CaseFold = 0x0010,
			Prefix = 0x0020,
			Suffix = 0x0040,
			/// <summary>
			/// Substring combines the Suffix and Prefix bits.
			/// </summary>
			Substring = 0x0040 + Prefix,
			Numeric = 0x0080,
			Regex = 0x0100,

			Equal = 1,
			Greater = 2,
			GreaterOrEqual = 3,
			Less = 4,
			LessOrEqual = 5,
			NotEqual = 6,
			True = 7
		}

		enum AslStatus : uint
		{
			OK = 0,

			InvalidArg = 1,
			InvalidStore = 2,
			InvalidString = 3,
			InvalidId = 4,
			InvalidMessage = 5,

			NotFound = 6,
			ReadFailed = 7,
			WriteFailed = 8,

			NoMemory = 9,
			AccessDenied = 10,
			ReadOnly = 11,
			WriteOnly = 12,

			MatchFailed = 13,
			NoRecords = 14, // no messages were found matching request

			Failed = 9999
		}

		enum AslType : uint
		{
			Message = 0,
			Query = 1
		}

		[DllImport (Library, EntryPoint = "asl_new")]
		static extern IntPtr CreateObject (AslType type);

		[DllImport (Library, EntryPoint = "asl_set_query")]
		static extern void SetQuery (IntPtr query, string key, string value, AslOperator op);

		[DllImport(Library, EntryPoint = "asl_search")]
		static extern IntPtr Search (IntPtr client, IntPtr query);

		[DllImport(Library, EntryPoint = "asl_get")]
		static extern IntPtr GetField (IntPtr message, string key);

		[DllImport(Library, EntryPoint = "aslresponse_next")]
		static extern IntPtr GetNextMessageFromResponse (IntPtr response);

		[DllImport(Library, EntryPoint = "aslresponse_free")]
		static extern void FreeResponse (IntPtr response);

		[DllImport(Library, EntryPoint = "asl_free")]
		static extern void FreeMessage (IntPtr message);

		/// <summary>
		/// Lazily yields the text of messages whose sender is UIKit and whose Time field lies
		/// between after, rounded down to whole seconds, and before, rounded up, or the current
		/// time when before is omitted. The native query and results are freed in finally, which
		/// runs when enumeration ends or the enumerator is disposed.
		/// </summary>
		public static IEnumerable<string> GetLogLines (DateTime after, DateTime? before = null)
		{
			IntPtr query = IntPtr.Zero, searchResults = IntPtr.Zero, response = IntPtr.Zero;
			var sw = Stopwatch.StartNew ();
			try {
				// ASL changed their ids of some events between iOS/OSX versions for some reason.
				// Identifying the ids of these events is kind of a pain, so I'll just
				// match on sender, which seems to be more stable between versions
				string sender = "UIKit";
				query = CreateObject (AslType.Query);
				SetQuery (query, AslKeySender, sender, AslOperator.Equal);

				searchResults = Search (IntPtr.Zero, query);
				if (searchResults != IntPtr.Zero) {
					response = GetNextMessageFromResponse (searchResults);
					while (response != IntPtr.Zero) {
						long nanoSecs;
						long afterSecs = ConvertToUnixTimestamp (after, out nanoSecs);

						long beforeSecs;
						if (before.HasValue) {
							beforeSecs = ConvertToUnixTimestamp (before.Value, out nanoSecs, true);
						} else {
							beforeSecs = (long)(DateTime.UtcNow - new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
							nanoSecs = 0;
						}

						bool skip = false;
						var id = GetFieldAsString (response, AslKeyMsgId);
						if (lastMessageId != null && long.Parse (id) <= long.Parse (lastMessageId)) {
							skip = true;
						}

						long messageTime;
						// A missing or non-numeric time also causes the message to be skipped.
						if (!long.TryParse (GetFieldAsString (response, AslKeyTime), out messageTime) || messageTime < afterSecs || messageTime > beforeSecs)
							skip = true;

						var message = GetFieldAsString (response, AslKeyMsg);
						
						// The next message is fetched before the skip check, so continue never
						// revisits the same response.
						response = GetNextMessageFromResponse (searchResults);

						if (skip)
						    continue;

						// Skipped messages do not advance lastMessageId, while accepted ones with
						// an empty body do.
						lastMessageId = id;
						
						if (string.IsNullOrEmpty (message))
							continue;
						
						yield return message;
					}
				}
			} finally {
				if (searchResults != IntPtr.Zero)
					FreeResponse (searchResults);
				if (query != IntPtr.Zero)
					FreeMessage (query);
				sw.Stop();

				LoggingService.LogInfo("ASL Search took {0}ms", sw.ElapsedMilliseconds);
			}
		}

		/// <summary>
		/// Returns whole seconds since the Unix epoch and the fraction in nanoseconds: 5.25 seconds
		/// after the epoch gives nanoSecs 250000000 and returns 5, or 6 with roundUp; an exact
		/// whole second is unchanged by rounding up.
		/// </summary>
		static long ConvertToUnixTimestamp (DateTime dt, out long nanoSecs, bool roundUp = false)
		{
			var unixTimestamp = (dt.ToUniversalTime () - new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			nanoSecs = (long)((unixTimestamp - Math.Truncate (unixTimestamp)) * 1E9);
			return (long)(roundUp ? Math.Ceiling (unixTimestamp) : Math.Floor (unixTimestamp));
		}

		static string GetFieldAsString(IntPtr message, string field)
		{
			var value = GetField (message, field);
			// A field absent from the message yields null, not an empty string.
			return value == IntPtr.Zero ? null : Marshal.PtrToStringAuto (value);
		}
	}
	
	// end of ASL HACK!
}
