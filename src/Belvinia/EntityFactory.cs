using System;

namespace Belvinia
{
	/// <summary>
	/// Builds entities from the JSON text of a response. Text that is not JSON of the expected shape gives
	/// null, so callers test the result.
	/// </summary>
	public static class EntityFactory<T> where T : class
	{
		/// <summary>
		/// With logErrors false a text that does not parse is dropped without a log line.
		/// </summary>
		public static T Create(string json, bool logErrors = true)
		{
			return parse<T>(json, logErrors);
		}

		public static T[] CreateArray(string json, bool logErrors = true)
		{
			return parse<T[]>(json, logErrors);
		}

		private static TResult parse<TResult>(string json, bool logErrors) where TResult : class
		{
			if (string.IsNullOrEmpty(json)) return null;
			try
			{
				return JSONConverter.ToObject<TResult>(json);
			}
			catch (Exception e)
			{
				if (logErrors) Log.Error("Cannot read " + typeof(TResult).Name + " from " + json + ": " + e.Message);
				return null;
			}
		}
	}
}
