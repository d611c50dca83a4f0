using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BestHTTP;
using Belvinia.Entities;
using Belvinia.Request;

namespace Belvinia.Services
{
	/// <summary>
	/// Base of every service: sends requests to Settings.BaseUri with the application id, API version, game
	/// version and current session token as headers, and turns an error status into the SDK exception the
	/// game reacts to (see exceptionFromResponse). Callbacks run on the main loop; a request's success
	/// callback runs only for a 2xx answer, its error callback for everything else.
	/// </summary>
	public abstract class BelviniaService
	{
		private ISessionsService sessionsService;

		/// <summary>
		/// The first path segment of the service's routes; services that only go through other services
		/// have none.
		/// </summary>
		protected virtual string BaseServiceUri
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// The sessions service whose current session authorizes the requests; SessionsService.Instance
		/// unless another one was set.
		/// </summary>
		public ISessionsService SessionsService
		{
			get { return sessionsService ?? Belvinia.Services.SessionsService.Instance; }
			set { sessionsService = value; }
		}

		/// <summary>
		/// Reports an IllegalAccessException and returns false when there is no current session.
		/// </summary>
		protected bool checkSession(Action<Exception> errorCallback)
		{
			if (SessionsService.CurrentSession == null || string.IsNullOrEmpty(SessionsService.CurrentSession.token))
			{
				CallbackTools.NotifyError(new IllegalAccessException("No session: log in first"), errorCallback);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sends a request to uri (relative to Settings.BaseUri). headers are added to the SDK's own;
		/// with useIdempotency the idempotency value goes as X-Idempotency-Key.
		/// </summary>
		protected void PerformRequest(string uri, HTTPMethods method, Action<IRequest, IResponse> callback, Action<Exception> errorCallback = null, HeaderCollection headers = null, string body = null, int idempotency = 0, bool useIdempotency = false)
		{
			HeaderCollection allHeaders = new HeaderCollection();
			allHeaders["X-Application-Id"] = Settings.ApplicationID;
			allHeaders["X-Api-Version"] = Settings.APIVersion;
			if (Settings.GameVersion != null) allHeaders["X-Game-Version"] = Settings.GameVersion;
			Session session = SessionsService.CurrentSession;
			if (session != null && session.token != null) allHeaders["X-Session-Token"] = session.token;
			if (useIdempotency) allHeaders["X-Idempotency-Key"] = idempotency.ToString(CultureInfo.InvariantCulture);
			if (body != null) allHeaders["Content-Type"] = "application/json; charset=utf-8";
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers) allHeaders[header.Key] = header.Value;
			}

			Uri fullUri = new Uri(Settings.BaseUri, uri);
			Log.Debug(method + " " + fullUri);
			BelviniaRequest request = new BelviniaRequest(fullUri, method, allHeaders, body, delegate(BelviniaRequest sent, IResponse response)
			{
				if (response == null)
				{
					CallbackTools.NotifyError(new ServerUnreachableException("No answer from " + fullUri), errorCallback);
				}
				else if (!response.IsSuccess)
				{
					CallbackTools.NotifyError(exceptionFromResponse(response), errorCallback);
				}
				else if (callback != null)
				{
					callback(sent, response);
				}
			});
			RequestRegistry.Add(request);
			request.Send();
		}

		/// <summary>
		/// GET of a path relative to Settings.BaseUri, as given; the callback gets the body text. With
		/// requiresSession the request is made only when there is a session.
		/// </summary>
		protected void Get(string path, Action<string> callback, Action<Exception> errorCallback = null, bool requiresSession = true)
		{
			if (requiresSession && !checkSession(errorCallback)) return;
			PerformRequest(path, HTTPMethods.Get, convertToTextCallback(callback), errorCallback);
		}

		/// <summary>
		/// GET of the service's objects that match the criteria.
		/// </summary>
		protected void Get(Criteria criteria, Action<string> callback, Action<Exception> errorCallback = null, bool requiresSession = true)
		{
			Get(attachCriteria(criteria, BaseServiceUri), callback, errorCallback, requiresSession);
		}

		/// <summary>
		/// POST of the entity to uri (the service's base URI when null); the callback gets the body text of
		/// the created object.
		/// </summary>
		protected void Create(Entity entity, Action<string> callback, Action<Exception> errorCallback = null, bool skipNulls = true, string uri = null)
		{
			string body = skipNulls ? entity.ToJSONSkipNulls() : JSONConverter.ToJSON(entity.ToDictionary(false));
			PerformRequest(uri ?? BaseServiceUri, HTTPMethods.Post, convertToTextCallback(callback), errorCallback, null, body);
		}

		/// <summary>
		/// PUT of the entity's non-null values to {uri}/{id} (the service's base URI when uri is null); the
		/// server merges them into the stored object.
		/// </summary>
		public void Update(string id, Entity entity, Action<Exception> errorCallback = null, string uri = null, Action callback = null)
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(id, "id", errorCallback)) return;
			PerformRequest(attachUrlParameter(id, uri ?? BaseServiceUri), HTTPMethods.Put, delegate(IRequest request, IResponse response)
			{
				_processEditResponse(request, response, callback, errorCallback);
			}, errorCallback, null, entity.ToJSONSkipNulls());
		}

		/// <summary>
		/// Appends a path segment: "profiles" and "abc" give "profiles/abc".
		/// </summary>
		protected string attachUrlParameter(string parameter, string uri)
		{
			return uri.TrimEnd('/') + "/" + Uri.EscapeDataString(parameter);
		}

		/// <summary>
		/// Appends the parameters as a query string, after "?" or after the query already there.
		/// </summary>
		protected string attachQueryString(Dictionary<string, object> parameters, string uri)
		{
			StringBuilder query = new StringBuilder(uri);
			char separator = uri.Contains("?") ? '&' : '?';
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				string value = parameter.Value is bool ? parameter.Value.ToString().ToLowerInvariant() : Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
				query.Append(separator).Append(Uri.EscapeDataString(parameter.Key)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
				separator = '&';
			}
			return query.ToString();
		}

		/// <summary>
		/// Appends the criteria as the one query parameter "criteria", a JSON object of its filters,
		/// searches, limit, offset, order and joins (the parts that are set).
		/// </summary>
		protected string attachCriteria(Criteria criteria, string uri)
		{
			Dictionary<string, object> json = new Dictionary<string, object>();
			if (criteria.Filters != null && criteria.Filters.Count > 0)
			{
				Dictionary<string, object> filters = new Dictionary<string, object>();
				foreach (KeyValuePair<string, Criteria.Filter> filter in criteria.Filters)
				{
					Dictionary<string, object> condition = new Dictionary<string, object>();
					condition["value"] = filter.Value.Value;
					if (filter.Value.Operator.HasValue) condition["operator"] = filter.Value.Operator.Value.ToString();
					filters[filter.Key] = condition;
				}
				json["filters"] = filters;
			}
			if (criteria.Searches != null && criteria.Searches.Count > 0) json["searches"] = criteria.Searches;
			if (criteria.Limit.HasValue) json["limit"] = criteria.Limit.Value;
			if (criteria.Offset.HasValue) json["offset"] = criteria.Offset.Value;
			if (criteria.OrderBy.HasValue)
			{
				Dictionary<string, object> order = new Dictionary<string, object>();
				order["field"] = criteria.OrderBy.Value.Field;
				order["order"] = criteria.OrderBy.Value.Order.ToString();
				json["order_by"] = order;
			}
			if (criteria.Joins != null && criteria.Joins.Count > 0) json["joins"] = criteria.Joins;
			if (json.Count == 0) return uri;

			Dictionary<string, object> query = new Dictionary<string, object>();
			query["criteria"] = JSONConverter.ToJSON(json);
			return attachQueryString(query, uri);
		}

		/// <summary>
		/// For requests whose answer carries no data: success for a 2xx answer, else the status's
		/// exception.
		/// </summary>
		protected void _processEditResponse(IRequest request, IResponse response, Action successCallback, Action<Exception> errorCallback)
		{
			if (response != null && response.IsSuccess)
			{
				CallbackTools.Call(successCallback);
			}
			else
			{
				CallbackTools.NotifyError(response != null ? exceptionFromResponse(response) : new ServerUnreachableException("No answer"), errorCallback);
			}
		}

		/// <summary>
		/// A text callback that hands the entity read from the text (null when it does not parse).
		/// </summary>
		protected Action<string> convertToStringCallback<T>(Action<T> callback) where T : class
		{
			if (callback == null) return null;
			return delegate(string text) { callback(EntityFactory<T>.Create(text)); };
		}

		private static Action<IRequest, IResponse> convertToTextCallback(Action<string> callback)
		{
			if (callback == null) return null;
			return delegate(IRequest request, IResponse response) { callback(response.BodyAsText); };
		}

		/// <summary>
		/// 400 InvalidArgument, 401/403 IllegalAccess, 404 UndefinedObject, 409 InvalidOperation,
		/// 412 PreconditionFailed, any other status a plain Exception. The message is the "message" of
		/// the JSON error body, or the body itself.
		/// </summary>
		protected static Exception exceptionFromResponse(IResponse response)
		{
			string message = response.BodyAsText;
			try
			{
				Dictionary<string, object> error = JSONConverter.ToObject<Dictionary<string, object>>(message);
				if (error != null && error.ContainsKey("message")) message = Convert.ToString(error["message"], CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				// Not a JSON error body: the raw text is the message.
			}
			switch (response.StatusCode)
			{
				case 400: return new InvalidArgumentException(message);
				case 401:
				case 403: return new IllegalAccessException(message);
				case 404: return new UndefinedObjectException(message);
				case 409: return new InvalidOperationException(message);
				case 412: return new PreconditionFailedException(message);
				default: return new Exception("HTTP " + response.StatusCode + ": " + message);
			}
		}
	}
}
