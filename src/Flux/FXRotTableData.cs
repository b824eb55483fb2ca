using System.Reflection;

namespace Flux
{
	/// <summary>The data of an FXRotTable: groups of rows (the properties), one column per item (an op...), a value
	/// in each cell read and written through GetData/SetData. A row's unit comes from its semantics.</summary>
	public abstract class FXRotTableData
	{
		/// <summary>The table showing the data (to refresh cells after an edit changed others)</summary>
		public FXRotTable Table { get; internal set; }

		/// <summary>The groups of rows, in order</summary>
		public abstract IList<object> Groups { get; }
		/// <summary>The rows of a group</summary>
		public abstract IList<object> Rows(object group);
		public abstract int Cols { get; }
		public virtual double ColWidth => 80;
		public abstract string ColName(int n);

		/// <summary>The row's title (null: the row's translated name)</summary>
		public virtual string GetPrintable(object row) => null;
		/// <summary>The kind of value of a row (its unit)</summary>
		public virtual ESemantics GetSemantics(object row)
			=> row is Enum e && e.GetType().GetMember(e.ToString()).FirstOrDefault()?.GetCustomAttribute<SemanticsAttribute>() is { } a ? a.Value : 0;

		/// <summary>The values a cell may take (a choice), or null for a typed value. An enum value chooses among its enum's members.</summary>
		public virtual IList<object> GetScope(object row, int col)
			=> GetData(row, col) is Enum e ? Enum.GetValues(e.GetType()).Cast<object>().ToList() : null;

		public abstract object GetData(object row, int col);
		public abstract bool SetData(object row, int col, object value);
		public virtual bool IsReadOnly(object row, int col) => false;

		/// <summary>The range a typed value must lie in (in the model's units)</summary>
		public virtual void GetRange(object row, int col, out double min, out double max)
		{
			min = double.MinValue;
			max = double.MaxValue;
		}
	}
}
