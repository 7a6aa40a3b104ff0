/*
 * The document formats the parser reads, storyboard and xib. TryConvert hands a document to
 * Xcode's ibtool, `ibtool --upgrade --write <output> <input>`, which upgrades it and writes it in
 * the format that the output file's extension names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace MonoTouch.Design.Server
{
	public abstract class FileFormat
	{
		protected abstract string Extension { get; }

		// Storyboards are typed "com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB", xibs
		// "com.apple.InterfaceBuilder3.CocoaTouch.XIB".
		public static FileFormat GetFormat (XElement document)
		{
			return ((string) document.Attribute ("type") ?? "").Contains (".Storyboard") ? new StoryboardFormat () : new XibFormat ();
		}

		/// <summary>
		/// Returns the converted XML, or null when ibtool is missing or fails, with the reason logged.
		/// </summary>
		public string TryConvert (string xcodeDeveloperRoot, string ibtoolPath, string xml)
		{
			var folder = Directory.CreateTempSubdirectory ("convert");
			try {
				var input = Path.Combine (folder.FullName, "input" + GetFormat (XDocument.Parse (xml).Root).Extension);
				var output = Path.Combine (folder.FullName, "output" + Extension);
				File.WriteAllText (input, xml);

				var startInfo = new ProcessStartInfo (ibtoolPath, new [] { "--upgrade", "--write", output, input }) {
					RedirectStandardOutput = true,
					RedirectStandardError = true
				};
				startInfo.Environment ["DEVELOPER_DIR"] = xcodeDeveloperRoot;
				using (var process = Process.Start (startInfo)) {
					var messages = process.StandardOutput.ReadToEndAsync ();
					var errors = process.StandardError.ReadToEnd ();
					process.WaitForExit ();
					if (process.ExitCode != 0) {
						LoggingService.LogError ("ibtool could not convert the document to {0} (exit code {1}): {2}{3}", Extension, process.ExitCode, messages.Result, errors);
						return null;
					}
				}
				return File.ReadAllText (output);
			} catch (Exception e) {
				LoggingService.LogError ("Could not convert the document with ibtool '{0}':", ibtoolPath, e);
				return null;
			} finally {
				folder.Delete (true);
			}
		}
	}

	public class StoryboardFormat : FileFormat
	{
		protected override string Extension => ".storyboard";
	}

	public class XibFormat : FileFormat
	{
		protected override string Extension => ".xib";
	}
}
