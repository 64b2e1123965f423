using System;

namespace Garlelio.FAT
{
	/// <summary>
	/// Raised by the FAT classes when their Exception property is true; the text holds the runtime's
	/// error code and its Windows meaning.
	/// </summary>
	public class FATS_Exception : Exception
	{
		public FATS_Exception(string str)
			: base(str) { }

		public FATS_Exception() { }
	}

	/// <summary>
	/// Raised for a wrong use of a FAT class: a missing handle, licence or parameter.
	/// </summary>
	public class FATS_ExceptionParameter : FATS_Exception
	{
		public FATS_ExceptionParameter(string str)
			: base(str) { }

		public FATS_ExceptionParameter() { }
	}

	/// <summary>
	/// Kind of a line that the runtime logs while it repairs a volume; the runtime's own numbers.
	/// </summary>
	public enum FATS_Log_Repair
	{
		Information = 0,
		Warning = 1,
		Error = 2,
		Repaired = 3
	}
}
