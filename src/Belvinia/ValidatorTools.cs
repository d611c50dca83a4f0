using System;
using System.Collections;
using System.Collections.Generic;
using Belvinia;

namespace Belvinia
{
	/// <summary>
	/// Validator tools for some commun validations.
	/// </summary>
	public static class ValidatorTools
	{
		/// <summary>
		/// Checks if the string is not null or empty.
		/// </summary>
		/// <returns><c>true</c>, if the string value passed is not null or empty <c>false</c> otherwise.</returns>
		/// <param name="fieldValue">String value.</param>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="errorCallback">Error callback.</param>
		/// <param name="logError">If set to <c>true</c> log error.</param>
		public static bool StringArgumentIsNotNullOrEmpty(string fieldValue, string fieldName, Action<Exception> errorCallback, bool logError = true) {
			if (string.IsNullOrEmpty (fieldValue)) {
				string errorMessage = string.Format ("Argument `{0}` cannot be null or empty.", fieldName);
				// With logError false the check fails silently and errorCallback is not called.
				if (logError) {
					CallbackTools.NotifyError (new InvalidSDKUsageException (errorMessage), errorCallback);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks if the object is not null.
		/// </summary>
		/// <returns><c>true</c>, if the object value passed is not null <c>false</c> otherwise.</returns>
		/// <param name="fieldValue">Object value.</param>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="errorCallback">Error callback.</param>
		/// <param name="logError">If set to <c>true</c> log error.</param>
		/// <param name="customMessage">Custom message.</param>
		public static bool ArgumentIsNotNull(object fieldValue, string fieldName, Action<Exception> errorCallback, bool logError = true, string customMessage = null) {
			if (fieldValue == null) {
				string errorMessage = customMessage != null ? customMessage : string.Format ("Argument `{0}` cannot be null.", fieldName);
				if (logError) {
					CallbackTools.NotifyError (new InvalidSDKUsageException (errorMessage), errorCallback);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks if the enumerable is not null or empty.
		/// </summary>
		/// <returns><c>true</c>, if the enumerable value passed is not null or empty <c>false</c> otherwise.</returns>
		/// <param name="fieldValue">Field value.</param>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="errorCallback">Error callback.</param>
		/// <param name="logError">If set to <c>true</c> log error.</param>
		public static bool EnumerableArgumentIsNotNullOrEmpty(IEnumerable fieldValue, string fieldName, Action<Exception> errorCallback, bool logError = true) {

			// Emptiness is tested by advancing a fresh enumerator once; for lazy sequences this
			// runs the first step of the source.
			bool isNullOrEmpty = fieldValue == null || !fieldValue.GetEnumerator().MoveNext();
			if (isNullOrEmpty) {
				string errorMessage = string.Format ("Argument `{0}` cannot be null or empty.", fieldName);
				if (logError) {
					CallbackTools.NotifyError ( new InvalidSDKUsageException(errorMessage), errorCallback);
				}
			}

			//We need to reset enumerator
			if(fieldValue != null)
				fieldValue.GetEnumerator().Reset();

			return !isNullOrEmpty;
		}

        /// <summary>
        /// Checks if the string is a valid UUID, it should be on the form of 255e6292ebc63b05ccb6f44c3c1438a3
        /// </summary>
        /// <param name="fieldValue">String value.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="errorCallback">Error callback.</param>
        /// <param name="logError">If set to <c>true</c> log error.</param>
        public static bool StringIsValidUUID(string fieldValue, string fieldName, Action<Exception> errorCallback, bool logError = true)
        {
            bool isValidUUIDResult = true;
            // uuid string lenth must be proper 32 chars
            if (fieldValue == null || fieldValue.Length != 32)
            {
                isValidUUIDResult = false;
            }
            else
            {
                for (int i = 0; i < 32; i++)
                {
					// Both lower and upper case hex digits are accepted.
					if (fieldValue[i] >= 'a' && fieldValue[i] <= 'f')
					{
						continue;
					}
					else if (fieldValue[i] >= 'A' && fieldValue[i] <= 'F')
					{
						continue;
					}
					else if (fieldValue[i] >= '0' && fieldValue[i] <= '9')
					{
						continue;
					}
					else
					{
						// The loop keeps going after a bad character; the result stays false.
						isValidUUIDResult = false;
					}
                }
            }

            if (!isValidUUIDResult && logError)
            {
                string errorMessage = string.Format("Argument `{0}` is not valid UUID.", fieldName);
                // A bad UUID reports InvalidArgumentException, while the other checks report
                // InvalidSDKUsageException.
                CallbackTools.NotifyError(new InvalidArgumentException(errorMessage), errorCallback);
            }

            return isValidUUIDResult;
        }
	}
}
