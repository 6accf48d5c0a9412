// Stand-in for the game's backend server (players, league teams and scores, competitions, share invites, finished offers): an in-process store that keeps what the game's client (ServerCommunicationController) sends, as far as its answers need it, and answers from it, in JSON, instead of over the network.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    // One answer of the server: unreachable (offline), refused (with the reason), or accepted with its JSON body.
    public class ServerResponse
    {
        public bool IsReachable;
        public bool Success;
        public string Error;
        public string Json;

        public static ServerResponse Unreachable()
        {
            return new ServerResponse { IsReachable = false, Error = "server unreachable" };
        }

        public static ServerResponse Refused(string error)
        {
            return new ServerResponse { IsReachable = true, Error = error };
        }

        public static ServerResponse Ok(JSONObject body)
        {
            return new ServerResponse { IsReachable = true, Success = true, Json = body.ToString() };
        }
    }

    public class ServerUser
    {
        public string Id;
        public string DeviceId;
        public string Name;
        public string Language;
        public int Level;
        public int PrestigeLevel;
        public string FacebookId;
        // The player whose invite this player accepted (null when none).
        public string ReferrerId;
        public List<FinishedOffer> PendingOffers = new List<FinishedOffer>();
    }

    public class LeagueMembership
    {
        public int SeasonId;
        public string UserId;
        public int TeamId;
        public int Score;
    }

    public class CompetitionEntry
    {
        public string UserId;
        public string Hashtag;
    }

    public class ShareInvite
    {
        public string ReferrerId;
    }

    public class FinishedOffer
    {
        public string TransactionId;
        public string Type;
        public int Amount;
        public string Currency;
    }

    public class BackendServer
    {
        // The one server every client in the process talks to; replace it for a fresh server.
        public static BackendServer Instance = new BackendServer();

        // While false every request is unreachable.
        public bool IsOnline = true;

        // The server's settings (the same balancing values the game uses): members per league team (0 = no limit),
        // and the reward of each accepted invite of one referrer, in order (currency, amount); invites past the list earn nothing.
        public int MaxLeagueTeamSize;
        public List<KeyValuePair<string, int>> InviteRewards = new List<KeyValuePair<string, int>>();

        public readonly List<ServerUser> Users = new List<ServerUser>();
        public readonly List<LeagueMembership> LeagueMemberships = new List<LeagueMembership>();
        public readonly List<CompetitionEntry> CompetitionEntries = new List<CompetitionEntry>();
        public readonly List<ShareInvite> ShareInvites = new List<ShareInvite>();

        private int nextUserId = 1;
        private int nextTransactionId = 1;

        public ServerUser FindUser(string userId)
        {
            return Users.FirstOrDefault(user => user.Id == userId);
        }

        // A device registers once: registering again from the same device renames that player and keeps its id.
        public ServerResponse Register(string deviceId, string name, string language, int level, int prestigeLevel, string facebookId)
        {
            if (!IsOnline) return ServerResponse.Unreachable();
            if (string.IsNullOrEmpty(name)) return ServerResponse.Refused("name missing");

            ServerUser user = string.IsNullOrEmpty(deviceId) ? null : Users.FirstOrDefault(u => u.DeviceId == deviceId);
            if (IsNameTaken(name, user)) return ServerResponse.Refused("name taken");

            if (user == null)
            {
                user = new ServerUser { Id = (nextUserId++).ToString(), DeviceId = deviceId };
                Users.Add(user);
            }
            user.Name = name;
            SetUserData(user, language, level, prestigeLevel, facebookId);
            return ServerResponse.Ok(UserJson(user));
        }

        // An empty name keeps the player's name; the other data is replaced.
        public ServerResponse UpdateUser(string userId, string name, string language, int level, int prestigeLevel, string facebookId)
        {
            if (!IsOnline) return ServerResponse.Unreachable();
            ServerUser user = FindUser(userId);
            if (user == null) return ServerResponse.Refused("unknown user");
            if (!string.IsNullOrEmpty(name))
            {
                if (IsNameTaken(name, user)) return ServerResponse.Refused("name taken");
                user.Name = name;
            }
            SetUserData(user, language, level, prestigeLevel, facebookId);
            return ServerResponse.Ok(UserJson(user));
        }

        public ServerResponse UpdateUserEmail(string userId, string email)
        {
            if (!IsOnline) return ServerResponse.Unreachable();
            ServerUser user = FindUser(userId);
            if (user == null) return ServerResponse.Refused("unknown user");
            if (string.IsNullOrEmpty(email) || !email.Contains("@")) return ServerResponse.Refused("invalid email");
            return ServerResponse.Ok(UserJson(user));
        }

        // {"teams":[{"id","member_count","score"}]}: every team with members in the season; a team's score is the sum of its members' scores.
        public ServerResponse GetLeagueTeams(int seasonId)
        {
            if (!IsOnline) return ServerResponse.Unreachable();
            JSONObject teams = new JSONObject(JSONObject.Type.ARRAY);
            foreach (IGrouping<int, LeagueMembership> team in LeagueMemberships.Where(m => m.SeasonId == seasonId).GroupBy(m => m.TeamId).OrderBy(g => g.Key))
            {
                JSONObject jsonTeam = new JSONObject(JSONObject.Type.OBJECT);
                jsonTeam.AddField("id", team.Key);
                jsonTeam.AddField("member_count", team.Count());
                jsonTeam.AddField("score", team.Sum(m => m.Score));
                teams.Add(jsonTeam);
            }
            JSONObject body = new JSONObject(JSONObject.Type.OBJECT);
            body.AddField("teams", teams);
            return ServerResponse.Ok(body);
        }

        // A player joins one team per season; a full team refuses. {"team_id"} of the joined team.
        public ServerResponse JoinLeagueTeam(string userId, int seasonId, int teamId)
        {
            if (!IsOnline) return ServerResponse.Unreachable();
            if (FindUser(userId) == null) return ServerResponse.Refused("unknown user");
            if (teamId < 0) return ServerResponse.Refused("unknown team");

            LeagueMembership membership = FindMembership(userId, seasonId);
            if (membership != null && membership.TeamId != teamId) return ServerResponse.Refused("already in another team");
            if (membership == null)
            {
                int members = LeagueMemberships.Count(m => m.SeasonId == seasonId && m.TeamId == teamId);
                if (MaxLeagueTeamSize > 0 && members >= MaxLeagueTeamSize) return ServerResponse.Refused("team full");
                LeagueMemberships.Add(new LeagueMembership { SeasonId = seasonId, UserId = userId, TeamId = teamId });
            }
            JSONObject body = new JSONObject(JSONObject.Type.OBJECT);
            body.AddField("team_id", teamId);
            return ServerResponse.Ok(body);
        }

        // Adds points to the player's score in his team. {"user":{"score"}} with the new total.
        public ServerResponse AddLeagueScore(string userId, int seasonId, int points)
        {
            if (!IsOnline) return ServerResponse.Unreachable();
            if (points < 0) return ServerResponse.Refused("negative score");
            LeagueMembership membership = FindMembership(userId, seasonId);
            if (membership == null) return ServerResponse.Refused("not in a team");
            membership.Score += points;

            JSONObject jsonUser = new JSONObject(JSONObject.Type.OBJECT);
            jsonUser.AddField("score", membership.Score);
            JSONObject body = new JSONObject(JSONObject.Type.OBJECT);
            body.AddField("user", jsonUser);
            return ServerResponse.Ok(body);
        }

        // The player's team, best first: {"score","rank","best":[{"name","score","level","prestige_level","facebook_id"}]}.
        public ServerResponse GetLeagueTeamTopPlayers(string userId, int seasonId)
        {
            if (!IsOnline) return ServerResponse.Unreachable();
            LeagueMembership own = FindMembership(userId, seasonId);
            if (own == null) return ServerResponse.Refused("not in a team");

            List<LeagueMembership> ranking = LeagueMemberships
                .Where(m => m.SeasonId == seasonId && m.TeamId == own.TeamId)
                .OrderByDescending(m => m.Score).ToList();
            JSONObject best = new JSONObject(JSONObject.Type.ARRAY);
            foreach (LeagueMembership membership in ranking)
            {
                ServerUser user = FindUser(membership.UserId);
                JSONObject jsonPlayer = new JSONObject(JSONObject.Type.OBJECT);
                jsonPlayer.AddField("name", user.Name);
                jsonPlayer.AddField("score", membership.Score);
                jsonPlayer.AddField("level", user.Level);
                jsonPlayer.AddField("prestige_level", user.PrestigeLevel);
                jsonPlayer.AddField("facebook_id", user.FacebookId ?? string.Empty);
                best.Add(jsonPlayer);
            }
            JSONObject body = new JSONObject(JSONObject.Type.OBJECT);
            body.AddField("score", own.Score);
            body.AddField("rank", ranking.IndexOf(own) + 1);
            body.AddField("best", best);
            return ServerResponse.Ok(body);
        }

        // One entry per player and hashtag.
        public ServerResponse EnterCompetition(string userId, string hashtag, int score, int minutes)
        {
            if (!IsOnline) return ServerResponse.Unreachable();
            ServerUser user = FindUser(userId);
            if (user == null) return ServerResponse.Refused("unknown user");
            if (string.IsNullOrEmpty(hashtag) || hashtag == "#") return ServerResponse.Refused("hashtag missing");
            if (CompetitionEntries.Any(e => e.UserId == userId && e.Hashtag == hashtag)) return ServerResponse.Refused("already entered");

            CompetitionEntries.Add(new CompetitionEntry { UserId = userId, Hashtag = hashtag });
            JSONObject body = new JSONObject(JSONObject.Type.OBJECT);
            body.AddField("hashtag", hashtag);
            body.AddField("score", score);
            body.AddField("minutes", minutes);
            return ServerResponse.Ok(body);
        }

        // A player accepts one invite, never his own; the referrer then gets the reward of his next invite as a finished offer of type "invite".
        public ServerResponse AcceptShareInvite(string userId, string referrerId, string network)
        {
            if (!IsOnline) return ServerResponse.Unreachable();
            ServerUser user = FindUser(userId);
            ServerUser referrer = FindUser(referrerId);
            if (user == null) return ServerResponse.Refused("unknown user");
            if (referrer == null) return ServerResponse.Refused("unknown referrer");
            if (referrer == user) return ServerResponse.Refused("own invite");
            if (user.ReferrerId != null) return ServerResponse.Refused("invite already accepted");

            int inviteIndex = ShareInvites.Count(invite => invite.ReferrerId == referrerId);
            user.ReferrerId = referrerId;
            ShareInvites.Add(new ShareInvite { ReferrerId = referrerId });
            if (inviteIndex < InviteRewards.Count)
            {
                AddFinishedOffer(referrerId, "invite", InviteRewards[inviteIndex].Value, InviteRewards[inviteIndex].Key);
            }
            JSONObject body = new JSONObject(JSONObject.Type.OBJECT);
            body.AddField("referrer", referrerId);
            return ServerResponse.Ok(body);
        }

        // Offers finished for a player on the server side (invites, pushes, league gold ...); the transaction id, or null for an unknown player.
        public string AddFinishedOffer(string userId, string type, int amount, string currency)
        {
            ServerUser user = FindUser(userId);
            if (user == null) return null;
            FinishedOffer offer = new FinishedOffer { TransactionId = "T" + nextTransactionId++, Type = type, Amount = amount, Currency = currency };
            user.PendingOffers.Add(offer);
            return offer.TransactionId;
        }

        // {"transactions":[{"transactionId","amount","type","currency"}]}: the offers not yet handed out, each handed out once.
        public ServerResponse GetFinishedOffers(string userId)
        {
            if (!IsOnline) return ServerResponse.Unreachable();
            ServerUser user = FindUser(userId);
            if (user == null) return ServerResponse.Refused("unknown user");

            JSONObject transactions = new JSONObject(JSONObject.Type.ARRAY);
            foreach (FinishedOffer offer in user.PendingOffers)
            {
                JSONObject jsonOffer = new JSONObject(JSONObject.Type.OBJECT);
                jsonOffer.AddField("transactionId", offer.TransactionId);
                jsonOffer.AddField("amount", offer.Amount);
                jsonOffer.AddField("type", offer.Type);
                jsonOffer.AddField("currency", offer.Currency);
                transactions.Add(jsonOffer);
            }
            user.PendingOffers.Clear();
            JSONObject body = new JSONObject(JSONObject.Type.OBJECT);
            body.AddField("transactions", transactions);
            return ServerResponse.Ok(body);
        }

        private bool IsNameTaken(string name, ServerUser except)
        {
            return Users.Any(u => u != except && string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private LeagueMembership FindMembership(string userId, int seasonId)
        {
            return LeagueMemberships.FirstOrDefault(m => m.UserId == userId && m.SeasonId == seasonId);
        }

        private static void SetUserData(ServerUser user, string language, int level, int prestigeLevel, string facebookId)
        {
            user.Language = language;
            user.Level = level;
            user.PrestigeLevel = prestigeLevel;
            user.FacebookId = facebookId;
        }

        private static JSONObject UserJson(ServerUser user)
        {
            JSONObject body = new JSONObject(JSONObject.Type.OBJECT);
            body.AddField("id", user.Id);
            body.AddField("name", user.Name);
            return body;
        }
    }
}
