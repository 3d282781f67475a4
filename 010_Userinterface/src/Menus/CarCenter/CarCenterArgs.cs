/*
 * Holds a single car identifier in a public, writable field.
 */
namespace UserInterface.Menus.CarCenter
{
	using System;

	public class CarCenterArgs
    {
		/// <summary>
		/// Starts empty rather than null.
		/// </summary>
		public string CarID = String.Empty;
	}
}
