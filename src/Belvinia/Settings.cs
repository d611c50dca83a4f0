/*
 * Holds process-wide SDK configuration: base URIs and application IDs for each server instance,
 * chosen by CurrentServerInstanceType, along with logging flags and validated version strings.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Belvinia.Entities;

namespace Belvinia
{
	/// <summary>
	/// Static class that holds all the Belvinia SDK settings.
	/// </summary>
	public static class Settings
	{		
		public static ServerInstanceTypes CurrentServerInstanceType;
		public static IDictionary<ServerInstanceTypes,Uri> BaseUris = new Dictionary<ServerInstanceTypes,Uri>();
		private static string _apiVersion;
		private static string _gameVersion;
		public static IDictionary<ServerInstanceTypes,string> ApplicationIDs = new Dictionary<ServerInstanceTypes, string>();
		public static bool IsLogEnabled = false;
		public static bool IsLogPersisted = false;

		public static Uri BaseUri {
			// Looks up the entry for the current instance type; with the default Dictionary, a
			// type that was never added throws KeyNotFoundException, so the maps must be filled
			// before reading.
			get { return BaseUris[CurrentServerInstanceType] ; }
		}

		public static string ApplicationID {
			get { return ApplicationIDs[CurrentServerInstanceType] ; }
		}

		public static string APIVersion {
			get {
				return _apiVersion;
			}
			set {
				if (string.IsNullOrEmpty(value)) {
					throw new ArgumentException("API Version must be set");
				}
				// Regex.IsMatch succeeds when any part of the value matches, so "2.1.0" and longer
				// strings containing such a match are accepted.
				if (!Regex.IsMatch(value, "2.[0-9]+.[0-9]+")) {
					throw new ArgumentException("API Version has invalid format");
				}
				_apiVersion = value;
			}
		}

		public static string GameVersion {
			get {
				return _gameVersion;
			}
			set {
				if (string.IsNullOrEmpty(value)) {
					// Unlike APIVersion, null or empty input clears the game version instead of
					// throwing.
					_gameVersion = null;
				} else {
					if (!Regex.IsMatch(value, "[0-9]+.[0-9]+")) {
						throw new System.ArgumentException("Game Version has invalid format");
					}
					_gameVersion = value;
				}
			}
		}
	}
}
