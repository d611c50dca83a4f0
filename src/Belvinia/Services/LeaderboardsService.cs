/*
 * Looks up and creates leaderboards under the "leaderboards" path and runs score operations
 * against one current leaderboard. CurrentLeaderboard is the state that the score methods share.
 * Callers set it directly, or through GetSingleByName or GetSingleByID with setAsCurrent. The
 * score methods pass its id, and for submit, delete and own-score calls the current profile's id,
 * to ScoresService. Calling a score method before a current leaderboard is set reports an
 * InvalidSDKUsageException through errorCallback and sends nothing. Leaderboard queries are always
 * filtered by the current session's application ID.
 */
using System.Collections.Generic;
using Belvinia.Entities;
using System;
using Belvinia.Request;
using BestHTTP;

namespace Belvinia.Services
{
    public class LeaderboardsService : BelviniaService, ILeaderboardsService
    {
        /// <summary>
        /// Takes each dependency from that service's singleton at construction; all of them can be
        /// replaced through their setters.
        /// </summary>
        public LeaderboardsService()
        {
            this.ScoresService = Belvinia.Services.ScoresService.Instance; ;
            this.SessionsService = Belvinia.Services.SessionsService.Instance;
            this.ProfilesService = Belvinia.Services.ProfilesService.Instance;
        }

        //* Singleton
        private static ILeaderboardsService _instance;
        /// <summary>
        /// Built on the first read of Instance; ResetInstance clears it so the next read builds a
        /// fresh object.
        /// </summary>
        public static ILeaderboardsService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LeaderboardsService();
                }
                return _instance;
            }
        }
        public static void ResetInstance()
        {
            _instance = null;
        }

        public IScoresService ScoresService { get; set; }
        public IProfilesService ProfilesService { get; set; }

        /// <summary>
        /// Read by every score method below. _getSingleLeaderboardFromListAndSetAsCurrent writes it
        /// when setAsCurrent is true.
        /// </summary>
        public Leaderboard CurrentLeaderboard { get; set; }
        public Dictionary<string, Leaderboard> LeaderboardsDictionary = new Dictionary<string, Leaderboard>();

        protected override string BaseServiceUri
        {
            get { return "leaderboards"; }
        }

        /// <summary>
        /// Adds the application_id filter to the caller's own Criteria object, so a reused Criteria
        /// carries that filter into later calls.
        /// </summary>
        public void Get(Criteria criteria, Action<Leaderboard[]> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.ArgumentIsNotNull(criteria, "criteria", errorCallback)) return;
            if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
            if (!checkSession(errorCallback)) return;

            criteria.Filters.AddSimpleValueFilter("application_id", SessionsService.CurrentSession.application_id);
            base.Get(criteria, delegate(string responseText)
            {
                // The response text is parsed into an array, which can be empty when nothing
                // matches.
                callback(EntityFactory<Leaderboard>.CreateArray(responseText));
            }, errorCallback, true);
        }

        /// <summary>
        /// New boards are always Simple, sorted descending, and do not accept worse scores.
        /// </summary>
        public void Create(string leaderboardName, Action<Leaderboard> callback = null, Action<Exception> errorCallback = null)
        {
            // The session is checked first because the new board's application_id comes from
            // SessionsService.CurrentSession.
            if (!checkSession(errorCallback)) return;

            LeaderboardCreation newLeaderboard = new LeaderboardCreation();
            newLeaderboard.name = leaderboardName;
            newLeaderboard.type = "Simple";
            newLeaderboard.application_id = SessionsService.CurrentSession.application_id;
            newLeaderboard.is_order_ascending = false;
            newLeaderboard.is_worse_score_accepted = false;

            // textCallback stays null when the caller passes no callback, so the response is only
            // parsed when someone will receive it.
            Action<string> textCallback = null;
            if (callback != null)
            {
                textCallback = delegate(string text) { callback(EntityFactory<Leaderboard>.Create(text)); };
            }
            base.Create(newLeaderboard, textCallback, errorCallback, true);
        }

        /// <summary>
        /// Looks up by the "name" field. The first match is returned, and it becomes current when
        /// setAsCurrent is true.
        /// </summary>
        public void GetSingleByName(string name, Action<Leaderboard> callback, Action<Exception> errorCallback = null, bool setAsCurrent = false)
        {
            _getByUniqueField(name, "name", callback, errorCallback, setAsCurrent);
        }

        /// <summary>
        /// Same lookup as GetSingleByName, filtering on "id" instead.
        /// </summary>
        public void GetSingleByID(string id, Action<Leaderboard> callback, Action<Exception> errorCallback = null, bool setAsCurrent = false)
        {
            _getByUniqueField(id, "id", callback, errorCallback, setAsCurrent);
        }
        /// <summary>
        /// limit and offset are optional and passed through unchanged. The leaderboard id is read
        /// from CurrentLeaderboard after the null check.
        /// </summary>
        public void GetScores(Action<Score[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null)
        {
            if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
            Leaderboard currentLeaderboard = _getCurrentLeaderboardOrNullAndNotifyError(errorCallback);
            if (currentLeaderboard != null)
            {
                ScoresService.Get(CurrentLeaderboard.id, callback, errorCallback, limit, offset, additionalProfileFields);
            }
        }
        /// <summary>
        /// Generic form of GetScores. TProfile sets the profile type that each returned Score
        /// carries.
        /// </summary>
        public void GetScores<TProfile>(Action<Score<TProfile>[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null) where TProfile : AbstractProfile, new()
        {
            if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
            Leaderboard currentLeaderboard = _getCurrentLeaderboardOrNullAndNotifyError(errorCallback);
            if (currentLeaderboard != null)
            {
                ScoresService.Get<TProfile>(CurrentLeaderboard.id, callback, errorCallback, limit, offset, additionalProfileFields);
            }
        }

        /// <summary>
        /// Checks run in order: relation ID, then callback, then current leaderboard. The first one
        /// that fails reports and stops the call.
        /// </summary>
        public void GetFriendsScores(string friendRelationID, Action<Score[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(friendRelationID, "friendRelationID", errorCallback)) return;
            if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
            Leaderboard currentLeaderboard = _getCurrentLeaderboardOrNullAndNotifyError(errorCallback);
            if (currentLeaderboard != null)
            {
                ScoresService.GetFriends(CurrentLeaderboard.id, friendRelationID, callback, errorCallback, limit, offset, additionalProfileFields);
            }
        }
        public void GetFriendsScores<TProfile>(string friendRelationID, Action<Score<TProfile>[]> callback, Action<Exception> errorCallback = null, uint? limit = null, uint? offset = null, IEnumerable<string> additionalProfileFields = null) where TProfile : AbstractProfile, new()
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(friendRelationID, "friendRelationID", errorCallback)) return;
            if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
            Leaderboard currentLeaderboard = _getCurrentLeaderboardOrNullAndNotifyError(errorCallback);
            if (currentLeaderboard != null)
            {
                ScoresService.GetFriends<TProfile>(CurrentLeaderboard.id, friendRelationID, callback, errorCallback, limit, offset, additionalProfileFields);
            }
        }

        /// <summary>
        /// Checks callback, then profileID, then the current leaderboard. Each failure reports
        /// through errorCallback and returns.
        /// </summary>
        public void GetScore(string profileID, Action<Score> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(profileID, "profileID", errorCallback)) return;
            Leaderboard currentLeaderboard = _getCurrentLeaderboardOrNullAndNotifyError(errorCallback);
            if (currentLeaderboard != null)
            {
                ScoresService.Get(CurrentLeaderboard.id, profileID, callback, errorCallback);
            }
        }
        /// <summary>
        /// Resolves the current profile and then calls GetScore, which repeats the callback check
        /// before querying.
        /// </summary>
        public void GetMyScore(Action<Score> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback)) return;
            AbstractProfile profile = _getCurrentProfileOrNullAndNotifyError(errorCallback);
            if (profile != null)
            {
                GetScore(profile.id, callback, errorCallback);
            }
        }
        /// <summary>
        /// Both lookups run before the null check, so each missing piece is reported by its own
        /// helper. The score is only submitted when both a current leaderboard and a current
        /// profile exist.
        /// </summary>
        public void SubmitScore(int value, Action<Score> callback, Action<Exception> errorCallback = null)
        {
            Leaderboard leaderboard = _getCurrentLeaderboardOrNullAndNotifyError(errorCallback);
            AbstractProfile profile = _getCurrentProfileOrNullAndNotifyError(errorCallback);
            if (profile != null && leaderboard != null)
            {
                ScoresService.Submit(CurrentLeaderboard.id, profile.id, value, callback, errorCallback);
            }
        }
        /// <summary>
        /// Same preconditions as SubmitScore: it needs both a current leaderboard and a current
        /// profile before asking ScoresService to delete that profile's score.
        /// </summary>
        public void DeleteScore(Action callback, Action<Exception> errorCallback = null)
        {
            Leaderboard leaderboard = _getCurrentLeaderboardOrNullAndNotifyError(errorCallback);
            AbstractProfile profile = _getCurrentProfileOrNullAndNotifyError(errorCallback);
            if (profile != null && leaderboard != null)
            {
                ScoresService.Delete(CurrentLeaderboard.id, profile.id, callback, errorCallback);
            }
        }
        /// <summary>
        /// Only needs a current leaderboard; no profile is involved.
        /// </summary>
        public void Count(Action<uint> callback, Action<Exception> errorCallback = null)
        {
            Leaderboard leaderboard = _getCurrentLeaderboardOrNullAndNotifyError(errorCallback);
            if (leaderboard != null)
            {
                ScoresService.Count(leaderboard.id, callback, errorCallback);
            }
        }

        private AbstractProfile _getCurrentProfileOrNullAndNotifyError(Action<Exception> errorCallback)
        {
            return ProfilesService.GetCurrentProfileOrNullAndNotifyError<AbstractProfile>(errorCallback);
        }
        /// <summary>
        /// Still returns CurrentLeaderboard after reporting the error, so a null result means the
        /// error was already sent and the caller must stop.
        /// </summary>
        private Leaderboard _getCurrentLeaderboardOrNullAndNotifyError(Action<Exception> errorCallback)
        {
            if (CurrentLeaderboard == null)
            {
                CallbackTools.NotifyError(
                    new InvalidSDKUsageException("Current Leaderboard not set. Set current leaderboard or use score service directly."), errorCallback);
            }
            return CurrentLeaderboard;
        }
        /// <summary>
        /// An empty array becomes an UndefinedObjectException. Otherwise the first element is used
        /// even if several boards matched. The board is set as current before callback runs, so the
        /// callback can call score methods right away.
        /// </summary>
        private void _getSingleLeaderboardFromListAndSetAsCurrent(Action<Leaderboard> callback, Action<Exception> errorCallback, bool setAsCurrent, Leaderboard[] leaderboards)
        {
            if (leaderboards.Length < 1)
            {
                CallbackTools.NotifyError(new UndefinedObjectException("Leaderboard not found"), errorCallback);
            }
            else
            {
                if (setAsCurrent)
                {
                    this.CurrentLeaderboard = leaderboards[0];
                }
                callback(leaderboards[0]);
            }
        }
        /// <summary>
        /// The field name doubles as the argument name in the validation error. The Get call below
        /// adds the application_id filter on top of this one.
        /// </summary>
        private void _getByUniqueField(string fieldValue, string fieldName, Action<Leaderboard> callback, Action<Exception> errorCallback, bool setAsCurrent)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(fieldValue, fieldName, errorCallback)) return;

            Criteria criteria = new Criteria();
            criteria.Filters.AddSimpleValueFilter(fieldName, fieldValue);

            this.Get(criteria, delegate(Leaderboard[] leaderboards)
            {
                _getSingleLeaderboardFromListAndSetAsCurrent(callback, errorCallback, setAsCurrent, leaderboards);
            }, errorCallback);
        }

        /// <summary>
        /// The interface's SessionsService is mapped onto the property inherited from
        /// BelviniaService, so both names read and write the same value.
        /// </summary>
        ISessionsService ILeaderboardsService.SessionsService
        {
            get { return this.SessionsService; }
            set { this.SessionsService = value; }
        }

        /// <summary>
        /// Payload sent by Create. The overridden ID always reads null, drops any value written to
        /// it, and is skipped by JSON, so the request carries no id field.
        /// </summary>
        public class LeaderboardCreation : Entity
        {
            public string name { get; set; }
            public string application_id { get; set; }
            public string type { get; set; }
            public bool is_order_ascending { get; set; }
            public bool is_worse_score_accepted { get; set; }
            [JsonIgnore]
            public override string ID { get { return null; } set { } }
        }
    }

}
