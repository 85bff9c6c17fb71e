/*
 * Groups parameter values by raw pointer into unmanaged memory. Each list pairs a values pointer
 * with a pointer to named ranges and their count. A group carries one numeric list and one string
 * list. These structs only hold the pointers, so whoever owns the memory must keep it alive while
 * they are read.
 */
namespace Eltador.Archicad.ArchicadApi
{
	public unsafe readonly struct API_ParameterList<T>
		where T : unmanaged
	{
		public readonly T* Values;

		public readonly API_ParameterRange* Ranges;

		/// <summary>
		/// Counts only the entries behind Ranges; no count for Values is stored here.
		/// </summary>
		public readonly int RangesCount;

		public API_ParameterList(T* values, API_ParameterRange* ranges, int rangesCount)
		{
			Values = values;
			Ranges = ranges;
			RangesCount = rangesCount;
		}
	}

	public unsafe readonly struct API_ParameterListGroup
	{
		public readonly API_ParameterList<double> Numeric;

		public readonly API_ParameterList<UniString> String;

		public API_ParameterListGroup(API_ParameterList<double> numeric, API_ParameterList<UniString> str)
		{
			Numeric = numeric;
			String = str;
		}
	}

	public unsafe readonly struct API_ParameterRange
	{
		public readonly UniString Name;

		public readonly int Start;

		public readonly int End;

		public readonly API_RangeType Type;

		public API_ParameterRange(UniString name, int start, int end, API_RangeType type)
		{
			Name = name;
			Start = start;
			End = end;
			Type = type;
		}
	}
}
