using System.IO;
using Garlelio.FAT;

/// <summary>
/// What the runtime's repair callbacks reach through their handle: the volume's stream, and the
/// writer that receives each log line.
/// </summary>
internal class CTLog
{
	private Stream _str;

	private TextWriter _log;

	internal CTLog(Stream str, TextWriter log)
	{
		_str = str;
		_log = log;
	}

	internal Stream GetStream()
	{
		return _str;
	}

	internal void SendLog(FATS_Log_Repair mode, uint numberlog, string s)
	{
		_log.WriteLine("{0} {1}: {2}", mode, numberlog, s);
	}
}
