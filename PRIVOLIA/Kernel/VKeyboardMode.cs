using System;
using System.Collections.Generic;

namespace PRIVOLIA.Kernel
{
	/// <summary>
	/// A keyboard mode: none (the default mode), one mode or several modes joined with '+'.
	/// This is a value: the properties that return a mode return a copy, so changing that copy
	/// does not change its owner. Two modes with the same parts are equal whatever their order.
	/// </summary>
	public struct VKeyboardMode
	{
		/// <summary>
		/// The distinct non-empty parts, sorted and joined with '+'. Null for default(VKeyboardMode).
		/// </summary>
		string _modes;

		#region Constructor

		/// <summary>
		/// Builds a mode from one mode or several modes joined with '+'. Empty parts are ignored.
		/// </summary>
		public VKeyboardMode( string modes )
		{
			_modes = Normalize( modes == null ? new string[0] : modes.Split( '+' ) );
		}

		#endregion

		#region Methods

		/// <summary>
		/// Tells whether oneMode is one of the parts of this mode.
		/// </summary>
		public bool HasMode( string oneMode )
		{
			return Array.IndexOf( Parts, oneMode ) >= 0;
		}

		/// <summary>
		/// Adds one mode to this one.
		/// </summary>
		public void AddOne( string oneMode )
		{
			_modes = Normalize( (ToString() + "+" + oneMode).Split( '+' ) );
		}

		/// <summary>
		/// Removes one mode from this one.
		/// </summary>
		public void RemoveOne( string oneMode )
		{
			List<string> l = new List<string>( Parts );
			l.Remove( oneMode );
			_modes = Normalize( l );
		}

		/// <summary>
		/// Removes every part of modes (one mode or several joined with '+') from this one.
		/// </summary>
		public void Remove( string modes )
		{
			List<string> l = new List<string>( Parts );
			foreach( string m in modes.Split( '+' ) ) l.Remove( m );
			_modes = Normalize( l );
		}

		/// <summary>
		/// Gets the parts of this mode (empty for the default mode).
		/// </summary>
		internal string[] Parts
		{
			get { return ToString().Split( new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries ); }
		}

		/// <summary>
		/// Tells whether every part of this mode is in modes.
		/// </summary>
		internal bool IsIn( IEnumerable<string> modes )
		{
			List<string> l = new List<string>( modes );
			foreach( string m in Parts ) if( !l.Contains( m ) ) return false;
			return true;
		}

		static string Normalize( IEnumerable<string> parts )
		{
			List<string> l = new List<string>();
			foreach( string p in parts ) if( p.Length > 0 && !l.Contains( p ) ) l.Add( p );
			l.Sort( StringComparer.Ordinal );
			return String.Join( "+", l.ToArray() );
		}

		#endregion

		#region Equality

		/// <summary>
		/// Gets the parts joined with '+', or the empty string for the default mode.
		/// </summary>
		public override string ToString()
		{
			return _modes ?? String.Empty;
		}

		public override bool Equals( object obj )
		{
			return obj is VKeyboardMode && this == (VKeyboardMode)obj;
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public static bool operator ==( VKeyboardMode m1, VKeyboardMode m2 )
		{
			return m1.ToString() == m2.ToString();
		}

		public static bool operator !=( VKeyboardMode m1, VKeyboardMode m2 )
		{
			return m1.ToString() != m2.ToString();
		}

		#endregion
	}
}
