/*
 * Holds fourteen shared, read-only EventKey objects, one per ability slot, each created once when
 * the class is first used. Callers reach them through the static fields, so every part of the
 * program that names the same field gets the same object.
 */
using UnityEngine;

namespace Rebellion.Abilities {
	public static class Abilities2
	{
		/// <summary>
		/// Because the field is readonly it cannot be pointed at another key after type
		/// initialisation, but the one instance is shared by every user of the field.
		/// </summary>
		public readonly static global::Utils.EventKey Ability01 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability02 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability03 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability04 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability05 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability06 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability07 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability08 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability09 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability10 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability11 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability12 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability13 = new global::Utils.EventKey();
		public readonly static global::Utils.EventKey Ability14 = new global::Utils.EventKey();
	}
}
