/* Expected Auotoresizing Malformed Output:
 * 
 * <UIView:0x15717f0 h=--& v=--& V:[UIButton:0x15cb610]-(V=8)-[UIView:0x15717f0]
 * 
 *  <V:[UIButton:0x15cb610]-(V=8)-[UIView:0x15717f0]>
 * 
 * Expected Layout Malformed Output:
 * 
 *  <V:[UIView:0x15717f0]-(20)-[UIButton:0x15cb610] ...>
 *  <V:[UIView:0x15717f0]-(NSSpace(20))-[UIButton:0x15cb610] ...> (* in CTRL+N mode, based on object note *)
 *  
 *  <H:|-(UIView:0x15717f0)] (can have '...' after the ')')
 *  
 *  <UIButton:0x15cb610.top == UIView:0x15717f0.top>
 *  
 *  <UIButton:0x15cb610.left + 8 <= UIView:0x15717f0.left>
 *  <UIButton:0x15cb610.trailing <= UIView:0x15717f0.trailing + 8>
 *  <UIButton:0x15cb610.height >= 20>
 *  
 *  <UIButton:0x15cb610.width == UIButton:0x15cb610.height>
 *  <V:[UIButton:0x16200e0]-(10)-[UIButton:0x1616460] ...> * in WYSIWYG (red connector) mode, based on object note
 */


using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace MonoTouch.Design.Server
{
	/// <summary>
	/// Parses one line of the layout engine's constraint conflict report into a
	/// ConflictingConstraint plus the ids of the views it mentions. Any unexpected character or end
	/// of stream throws ParseException instead of returning a partial result.
	/// </summary>
	public static class ConstraintEngineOutputParser
	{
		static void ParseFail (string message)
		{
			throw new ParseException (message);
		}

		static void ParseAssert (bool condition, string message = "Assert failed")
		{
			if (!condition)
				ParseFail (message);
		}

		/// <summary>
		/// ThreadStatic initializers run only on the first thread, so ObtainBuilder creates the
		/// builder lazily for each thread. Text taken from it must be copied out before the next
		/// ObtainBuilder call clears it.
		/// </summary>
		[ThreadStatic]
		static StringBuilder sb = null;

		public static ConflictingConstraint ParseLine (TextReader reader)
		{
			ParseAssert (ReadChar (reader) == '<', "Line should begin with '<'");

			var rootRef = ParseObjectDescription (reader);
			// The tuple holds the id first and the type name second, so the two are swapped for
			// the constructor, whose ConstraintType then selects the branch.
			var constraint = new ConflictingConstraint (rootRef.Item2, rootRef.Item1);

			switch (constraint.ConstraintType) {
			case ConflictingConstraint.Type.AutoresizingMask:
				constraint.HintViewIds = ParseAutoresizingMaskConstraint (reader);
				break;
			case ConflictingConstraint.Type.Layout:
				constraint.HintViewIds = ParseLayoutConstraint (reader);
				break;
			default:
				// Other constraint types are still parsed so the closing '>' check lines up, but
				// their view ids are discarded.
				ParseLayoutConstraint (reader);
				break;
			}

			ParseAssert (ReadChar (reader) == '>', "Line should end with '>'");

			return constraint;
		}

		/// <summary>
		/// Handles the autoresizing form "UIView:0x… h=--&amp; v=--&amp; V:[…]-(8)-[…]", where the
		/// two mask groups are checked and ignored and only the trailing layout expression supplies
		/// ids.
		/// </summary>
		static long[] ParseAutoresizingMaskConstraint (TextReader reader)
		{
			CleanWhiteSpace (reader);

			ParseAutoresizingMaskDefinition (reader);

			CleanWhiteSpace (reader);

			ParseAutoresizingMaskDefinition (reader);

			CleanWhiteSpace (reader);

			return ParseLayoutExpression (reader);
		}

		/// <summary>
		/// Member names end ParseObjectMember's scan, which stops on the first exact match.
		/// </summary>
		static readonly HashSet<string> equationMembers = new HashSet<string> () { "top", "bottom", "left", "right", "width", "height", "baseline", "midY", "midX", "leading", "trailing" };
		static readonly HashSet<char> equationOperators = new HashSet<char> () { '<', '=', '>' };
		/// <summary>
		/// Signs and the dot count as number characters, so offsets like "-8" or "+ 8" are consumed
		/// as numbers.
		/// </summary>
		static readonly HashSet<char> numberElements = new HashSet<char> () { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '+', '-', '.' };

		/// <summary>
		/// Accepts exactly "h=" or "v=" followed by three '-' or '&amp;' characters, as in
		/// "h=--&amp;". Trailing whitespace is left for the caller.
		/// </summary>
		static void ParseAutoresizingMaskDefinition (TextReader reader)
		{
			var dim = ReadChar (reader);

			ParseAssert (dim == 'h' || dim == 'v', "Assert failed");
			ParseAssert (ReadChar (reader) == '=', "Assert failed");

			for (int i = 0; i < 3; i++) {
				var attr = ReadChar (reader);
				ParseAssert (attr == '-' || attr == '&', "Assert failed");
			}
		}

		static long[] ParseLayoutConstraint (TextReader reader)
		{
			CleanWhiteSpace (reader);

			return ParseLayoutExpression (reader);
		}

		static long[] ParseLayoutExpression (TextReader reader)
		{
			var cur = PeekChar (reader);
			if (cur == 'V' || cur == 'H')
				return ParseLayoutAxisExpression (reader);
			
			return ParseLayoutEquationExpression (reader);
		}

		/// <summary>
		/// Parses "V:[A]-(20)-[B]" into the ids of A and B. A '|' on either side stands for a
		/// superview edge whose view is named later in the line.
		/// </summary>
		static long[] ParseLayoutAxisExpression (TextReader reader)
		{
			var axis = ReadChar (reader);
			ParseAssert (axis == 'V' || axis == 'H', "Assert failed");
			ParseAssert (ReadChar (reader) == ':', "Assert failed");
			
			Tuple<long, string> firstRef = null;
			if (PeekChar (reader) != '|') {
				ParseAssert (ReadChar (reader) == '[', "Assert failed");
				firstRef = ParseObjectDescription (reader);
				
				// bad expression detected - only one opening viewRef
				if (PeekChar (reader) == '(') {
					ParseAssert (ReadChar (reader) == '(', "Assert failed");
					ParseNumber (reader);
					ParseAssert (ReadChar (reader) == ')', "Assert failed");
					ParseAssert (ReadChar (reader) == ']', "Assert failed");

					// In this form only the first view is known, so a single id is returned.
					return new [] { firstRef.Item1 };
				}
				
				ParseAssert (ReadChar (reader) == ']', "Assert failed");
			} else {
				ParseAssert (ReadChar (reader) == '|', "Assert failed");
			}
			
			ParseAssert (ReadChar (reader) == '-', "Assert failed");
			ParseAssert (ReadChar (reader) == '(', "Assert failed");
			// Ignore value, can be NSSpace
			if (PeekChar (reader) == 'N') {
				const string nsSpace = "NSSpace";
				foreach (var c in nsSpace) {
					ParseAssert (ReadChar (reader) == c, "Assert failed");
				}
				ParseAssert (ReadChar (reader) == '(', "Assert failed");
				ParseNumber (reader);
				ParseAssert (ReadChar (reader) == ')', "Assert failed");
			}
			else {
				ParseNumber (reader);
			}
			
			ParseAssert (ReadChar (reader) == ')', "Assert failed");
			ParseAssert (ReadChar (reader) == '-', "Assert failed");

			Tuple<long, string> secondRef = null;
			if (PeekChar (reader) != '|') {
				ParseAssert (ReadChar (reader) == '[', "Assert failed");
				secondRef = ParseObjectDescription (reader);
				ParseAssert (ReadChar (reader) == ']', "Assert failed");
			} else {
				ParseAssert (ReadChar (reader) == '|', "Assert failed");
			}

			// expression omitted at least one reference
			if (firstRef == null || secondRef == null) {
				CleanWhiteSpace (reader);
				// The names clause supplies the view behind '|', so "H:|-(20)-[B] (Names: '|':S)"
				// returns S's id first and B's second.
				const string rest = @"(Names: '|':";
				foreach (var c in rest) {
					ParseAssert (ReadChar (reader) == c, "Didn't find: " + c);
				}
				var lastRef = ParseObjectDescription (reader);
				if (firstRef == null)
					firstRef = lastRef;
				else if (secondRef == null)
					secondRef = lastRef;
				CleanWhiteSpace (reader);
				ParseAssert (ReadChar (reader) == ')', "Assert failed");
			}
			return new [] { firstRef.Item1, secondRef.Item1 };
		}

		/// <summary>
		/// Parses "A.top == B.top" into both ids, or "A.height &gt;= 20" into A's id alone. The
		/// relation is one or two characters from '&lt;', '=' and '&gt;'.
		/// </summary>
		static long[] ParseLayoutEquationExpression (TextReader reader)
		{
			var leftRef = ParseObjectDescription (reader);
			ParseObjectMember (reader);
			CleanWhiteSpace (reader);
			ParseAssert (equationOperators.Contains (ReadChar (reader)), "Assert failed");
			if (equationOperators.Contains (PeekChar (reader)))
				ReadChar (reader); // only one more maximum
			CleanWhiteSpace (reader);

			// A right-hand side that does not start with a number character is read as a second
			// view reference.
			if (! numberElements.Contains (PeekChar (reader))) {
				var rightRef = ParseObjectDescription (reader);
				ParseObjectMember (reader);
				// Because ParseNumber can't handle values such as 1.2 there, 
				// we optionally call it on the offset based on the next character being a whitespace.
				if (PeekChar (reader) == ' ') {
					CleanWhiteSpace  (reader);
					ParseNumber (reader);
					CleanWhiteSpace (reader);
				}
				return new [] { leftRef.Item1, rightRef.Item1 };
			} else {
				ParseNumber (reader);
				return new [] { leftRef.Item1 };
			}
		}

		/// <summary>
		/// Consumes number characters and any whitespace after each, discarding the value. It
		/// consumes nothing when the next character is not a number character.
		/// </summary>
		static void ParseNumber (TextReader reader)
		{
			while (numberElements.Contains (PeekChar (reader))) {
				ReadChar (reader);
				CleanWhiteSpace (reader);
			}
		}

		/// <summary>
		/// Reads ".top" one character at a time until "top" matches a known member.
		/// </summary>
		static void ParseObjectMember (TextReader reader)
		{
			ParseAssert (ReadChar (reader) == '.', "Assert failed");

			var sb = ObtainBuilder ();

			do {
				sb.Append (ReadChar (reader));
			} while (!equationMembers.Contains (sb.ToString ()));
		}

		/// <summary>
		/// Reads the type name up to ':', requires "0x", then reads letters and digits as hex.
		/// "UIView:0x15717f0" gives the id 0x15717f0 with the name "UIView". The name is taken as a
		/// string before the builder is cleared for reuse.
		/// </summary>
		static Tuple<long, string> ParseObjectDescription (TextReader reader)
		{
			var builder = ObtainBuilder ();
			
			char current;
			while ((current = ReadChar (reader)) != ':')
				builder.Append (current);
			
			var typeName = builder.ToString ();
			builder.Clear ();
			
			ParseAssert (ReadChar (reader) == '0', "Assert failed");
			ParseAssert (ReadChar (reader) == 'x', "Assert failed");
			while (Char.IsLetterOrDigit (PeekChar (reader)))
				builder.Append (ReadChar (reader));
			
			// A letter that is not a hex digit makes long.Parse throw FormatException rather than
			// ParseException.
			var nsIdent = long.Parse (builder.ToString (), NumberStyles.HexNumber);

			return Tuple.Create (nsIdent, typeName);
		}
		
		static char ReadChar (TextReader reader)
		{
			// ParseFail always throws, so the cast is reached only for a real character.
			int read = reader.Read ();
			if (read == -1)
				ParseFail ("Expected character but got end of stream");
			return (char) read;
		}

		static char PeekChar (TextReader reader)
		{
			int read = reader.Peek ();
			if (read == -1)
				ParseFail ("Expected character but got end of stream");
			return (char) read;
		}

		/// <summary>
		/// Unlike PeekChar, reaching end of stream here is not an error.
		/// </summary>
		static void CleanWhiteSpace (TextReader reader)
		{
			while (true) {
				int next = reader.Peek ();
				if (next == -1 || !Char.IsWhiteSpace ((char) next))
					break;
				reader.Read ();
			}
		}

		static StringBuilder ObtainBuilder ()
		{
			if (sb == null)
				sb = new StringBuilder ();
			else
				sb.Clear ();
			return sb;
		}
		
		/// <summary>
		/// Only the first line is checked, so text with no Environment.NewLine returns false even
		/// if it ends with the expected sentence.
		/// </summary>
		public static bool IsConstraintEngineOutputLog (string log)
		{
			if (log == null)
				return false;

			var index = log.IndexOf (Environment.NewLine);
			if (index == -1)
				return false;

			var firstLine = log.Substring (0, index);

			return firstLine.EndsWith ("Unable to simultaneously satisfy constraints.");
		}

		public class ParseException : ApplicationException
		{
			public ParseException (string message) : base (message)
			{
			}
		}
	}
}
