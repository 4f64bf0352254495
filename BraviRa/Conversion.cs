using System;

/// <summary>
/// This - specifically - is used to convert data in and out of the server
/// </summary>
namespace BraviRa
{
	public class Conversion
	{
		/// <summary>
		/// Converts 'time_t' format date to 'DateTime'
		/// </summary>
		public DateTime Time_tToDateTime(long time_TDate)
		{
			DateTime dtReturn = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			return dtReturn.AddSeconds(time_TDate);
		}
	}
}
