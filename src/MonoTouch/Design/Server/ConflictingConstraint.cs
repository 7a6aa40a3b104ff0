/*
 * Describes one Auto Layout constraint that the layout engine reported as conflicting. It holds
 * the constraint's kind, parsed from the native class name, its native handle, and the native
 * handles of the views involved, which guide matching the conflict to a model object.
 */
using System;
using System.Linq;

namespace MonoTouch.Design.Server {
	public struct ConflictingConstraint {
		public enum Type {
			Unknown,
			Layout,
			AutoresizingMask
		}

		public ConflictingConstraint (string constraintType, long constraintHandle) : this (ParseConstraintType (constraintType), constraintHandle)
		{
		}

		/// <summary>
		/// Only these two exact class names map to a kind; any other name, null included, yields
		/// Unknown, which matching ignores.
		/// </summary>
		public static Type ParseConstraintType (string type)
		{
			switch (type) {
			case "NSLayoutConstraint":
				return Type.Layout;
			case "NSAutoresizingMaskLayoutConstraint":
				return Type.AutoresizingMask;
			}

			return Type.Unknown;
		}

		public ConflictingConstraint (Type constraintType, long constraintHandle)
		{
			hintViewIds = null;
			ConstraintType = constraintType;
			ConstraintHandle = constraintHandle;
		}

		long[] hintViewIds;

		public Type ConstraintType {
			get;
			set;
		}

		public long ConstraintHandle {
			get;
			set;
		}

		public long[] HintViewIds {
			get {
				// Never returns null: an unset array becomes an empty one, so callers read Length
				// and enumerate without checks.
				return hintViewIds ?? (hintViewIds = new long[0]);
			}
			set {
				hintViewIds = value;
			}
		}

		public override string ToString ()
		{
			return string.Format (
				"[ConflictingConstraint: ConstraintType={0}, ConstraintHandle={1}, HintViewIds={2}]", 
				ConstraintType,
				ConstraintHandle.ToString ("X"),
				"(" + string.Join (", ", HintViewIds.Select (h => h.ToString ("X"))) + ")");
		}
	}
}
