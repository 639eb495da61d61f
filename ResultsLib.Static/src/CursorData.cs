/*
 * Passes the inherited _lines value through unchanged as the object value of one hidden generic
 * result, CursorData1D, on each Calculate, keeping no state of its own.
 */
namespace ResultsLib.Static
{
	using System.Diagnostics.CodeAnalysis;

	using EvsaLix.Results;

	using Fenreria.Interfaces.ResultEngine;

	using Fenreria.ResultEngine;

	[SuppressMessage("StyleCop.CSharp.NamingRules", 
		        "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Hungarian notation is a readability standard that uses prefixes for variable names - not going to change.")]
	public class CursorData : Calculation1D
	{
		private readonly IResult _result;

		public CursorData()
		{
			this._result = this.AddResult("CursorData1D", ResultType.Generic);
			this._result.Hide();
		}

		public override void Calculate()
		{
			this._result.OValue = this._lines;
		}
	}
}
