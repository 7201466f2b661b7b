/*
 * Serializes session, question, response and user data for Mirror networking as extension methods
 * on NetworkWriter and NetworkReader, one Write/Read pair per type. Each reader consumes fields in
 * exactly the order its writer emits them, so both methods of a pair must change together or every
 * later field is misread. Larger types are built from smaller pairs: a question writes its
 * settings, then its responses (each carrying a user), then its round rankings. Custom lists are
 * prefixed by an int count, and enums travel as their names and are parsed back by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;

namespace ExtensionMethods
{
    public static class CustomReadWriteFunctions
    {
        // nested list functions
        public static void WriteNestedListOfStrings(this NetworkWriter writer, List<List<string>> nestedList)
        {
            // The outer count goes first, then each inner list goes through Mirror's WriteList,
            // which carries its own length; so [["a","b"],[]] writes 2, then the list a,b, then an
            // empty list.
            writer.WriteInt(nestedList.Count);
            foreach (List<string> list in nestedList)
            {
                writer.WriteList(list);
            }
        }

        public static List<List<string>> ReadNestedListOfStrings(this NetworkReader reader)
        {
            // Reads back what WriteNestedListOfStrings wrote; a count of 0 yields an empty outer
            // list, and otherwise exactly that many inner lists are read.
            int size = reader.ReadInt();
            List<List<string>> nestedList = new List<List<string>>();
            for (int i = 0; i < size; i++)
            {
                nestedList.Add(reader.ReadList<string>());
            }
            return nestedList;
        }

        public static void WriteNestedListOfInts(this NetworkWriter writer, List<List<int>> nestedList)
        {
            // Same layout as the string version: an int count, then one length-prefixed list per
            // entry.
            writer.WriteInt(nestedList.Count);
            foreach (List<int> list in nestedList)
            {
                writer.WriteList(list);
            }
        }

        public static List<List<int>> ReadNestedListOfInts(this NetworkReader reader)
        {
            int size = reader.ReadInt();
            List<List<int>> nestedList = new List<List<int>>();
            for (int i = 0; i < size; i++)
            {
                nestedList.Add(reader.ReadList<int>());
            }
            return nestedList;
        }

        // list of strings
        public static void WriteListOfStrings(this NetworkWriter writer, List<string> list)
        {
            // Wraps Mirror's list encoding; WriteUser and ReadUser use this pair for a user's
            // logs.
            writer.WriteList(list);
        }

        public static List<string> ReadListOfStrings(this NetworkReader reader)
        {
            return reader.ReadList<string>();
        }

        // list of question responses
        public static void WriteListOfQuestionResponses(this NetworkWriter writer, List<QuestionResponse> responseList)
        {
            // Fields are written inline in the same order as WriteQuestionResponse (page, user,
            // final list, initial list), which lets the reader below decode each element with
            // ReadQuestionResponse; if either order changes, the other must too.
            writer.WriteInt(responseList.Count);
            foreach (QuestionResponse response in responseList)
            {
                writer.WriteInt(response.page);
                writer.WriteUser(response.user);
                writer.WriteList(response.finalList);
                writer.WriteList(response.initialList);
            }
        }

        public static List<QuestionResponse> ReadListOfQuestionResponses(this NetworkReader reader)
        {
            int size = reader.ReadInt();
            List<QuestionResponse> responseList = new List<QuestionResponse>();
            for (int i = 0; i < size; i++)
            {
                // Each element is decoded with the single-response reader, so the count read above
                // must equal the number of responses written.
                responseList.Add(reader.ReadQuestionResponse());
            }
            return responseList;
        }

        // question response
        public static void WriteQuestionResponse(this NetworkWriter writer, QuestionResponse r)
        {
            writer.WriteInt(r.page);
            writer.WriteUser(r.user);
            writer.WriteList(r.finalList);
            writer.WriteList(r.initialList);
        }

        public static QuestionResponse ReadQuestionResponse(this NetworkReader reader)
        {
            QuestionResponse response = new QuestionResponse();
            // Order must match WriteQuestionResponse: page, user, then finalList before
            // initialList; both are string lists, so swapping the two reads would silently
            // exchange their contents.
            response.page = reader.ReadInt();
            response.user = reader.ReadUser();
            response.finalList = reader.ReadList<string>();
            response.initialList = reader.ReadList<string>();
            return response;
        }

        // confidence response
        public static void WriteConfidenceResponse(this NetworkWriter writer, ConfidenceResponse r)
        {
            writer.WriteInt(r.page);
            writer.WriteUser(r.user);
            // Confidence values follow the same page-and-user header that a question response
            // uses, then go out as a float list.
            writer.WriteList(r.responses);
        }

        public static ConfidenceResponse ReadConfidenceResponse(this NetworkReader reader)
        {
            ConfidenceResponse response = new ConfidenceResponse();
            response.page = reader.ReadInt();
            response.user = reader.ReadUser();
            response.responses = reader.ReadList<float>();
            return response;
        }

        // USER
        public static void WriteUser(this NetworkWriter writer, User user)
        {
            // Order is username, lastSeenTime as a long, uniqueID, then logs; ReadUser reads them
            // in that order into a new User.
            writer.WriteString(user.username);
            writer.WriteLong(user.lastSeenTime);
            writer.WriteString(user.uniqueID);
            writer.WriteListOfStrings(user.logs);
        }

        public static User ReadUser(this NetworkReader reader)
        {
            User user = new User();
            user.username = reader.ReadString();
            user.lastSeenTime = reader.ReadLong();
            user.uniqueID = reader.ReadString();
            user.logs = reader.ReadListOfStrings();
            return user;
        }

        // question settings
        public static void WriteListQuestionSettings(this NetworkWriter writer, List<QuestionSettings> settingsList)
        {
            writer.WriteInt(settingsList.Count);
            foreach (QuestionSettings settings in settingsList)
            {
                writer.WriteQuestionSettings(settings);
            }
        }

        public static List<QuestionSettings> ReadListQuestionSettings(this NetworkReader reader)
        {
            int size = reader.ReadInt();
            List<QuestionSettings> settingsList = new List<QuestionSettings>();
            for (int i = 0; i < size; i++)
            {
                settingsList.Add(reader.ReadQuestionSettings());
            }
            return settingsList;
        }

        public static void WriteQuestionSettings(this NetworkWriter writer, QuestionSettings s)
        {
            // rankingType is written as its enum name rather than its number, so the wire form
            // follows the member's name.
            writer.WriteString(s.text);
            writer.WriteList(s.flipsPerRound);
            writer.WriteList(s.objects);
            writer.WriteBool(s.showPoints);
            writer.WriteInt(s.timeLimit);
            writer.WriteString(s.rankingType.ToString());
        }

        public static QuestionSettings ReadQuestionSettings(this NetworkReader reader)
        {
            QuestionSettings s = new QuestionSettings();
            s.text = reader.ReadString();
            s.flipsPerRound = reader.ReadList<int>();
            s.objects = reader.ReadList<string>();
            s.showPoints = reader.ReadBool();
            s.timeLimit = reader.ReadInt();
            // Enum.Parse resolves the name written by WriteQuestionSettings; a string that matches
            // no RankingType member makes it throw and aborts the read.
            s.rankingType = (RankingType)Enum.Parse(typeof(RankingType), reader.ReadString());

            return s;
        }


        // Question
        public static void WriteQuestion(this NetworkWriter writer, Question q)
        {
            // Settings, responses and round rankings are written back to back with no separators,
            // so ReadQuestion must read them in this order.
            writer.WriteQuestionSettings(q.settings);
            writer.WriteListOfQuestionResponses(q.responses);
            writer.WriteNestedListOfStrings(q.roundRankings);
        }

        public static Question ReadQuestion(this NetworkReader reader)
        {
            Question q = new Question();
            q.settings = reader.ReadQuestionSettings();
            q.responses = reader.ReadListOfQuestionResponses();
            q.roundRankings = reader.ReadNestedListOfStrings();

            return q;
        }

        // SessionSettings
        public static void WriteSessionSettings(this NetworkWriter writer, SessionSettings s)
        {
            // followUpQuestion and aggregationMechanism are sent as enum names, and the other
            // fields are sent as raw values in a fixed order.
            writer.WriteList(s.questions);
            writer.WriteBool(s.useFlips);
            writer.WriteBool(s.serialLoad);
            writer.WriteInt(s.responsesPerRound);
            writer.WriteInt(s.numRounds);
            writer.WriteString(s.followUpQuestion.ToString());
            writer.WriteString(s.followUpText);
            writer.WriteInt(s.hyperswarmSize);
            writer.WriteInt(s.bootstrappingSamples);
            writer.WriteFloat(s.clipping);
            writer.WriteString(s.aggregationMechanism.ToString());
        }

        public static SessionSettings ReadSessionSettings(this NetworkReader reader)
        {
            SessionSettings s = new SessionSettings();
            // Reads follow WriteSessionSettings field for field; the two enum fields are parsed
            // from their names and throw if a name has no matching member.
            s.questions = reader.ReadList<Question>();
            s.useFlips = reader.ReadBool();
            s.serialLoad = reader.ReadBool();
            s.responsesPerRound = reader.ReadInt();
            s.numRounds = reader.ReadInt();
            s.followUpQuestion = (FollowUpQuestionType)Enum.Parse(typeof(FollowUpQuestionType), reader.ReadString());
            s.followUpText = reader.ReadString();
            s.hyperswarmSize = reader.ReadInt();
            s.bootstrappingSamples = reader.ReadInt();
            s.clipping = reader.ReadFloat();
            s.aggregationMechanism = (AggregationMechanism)Enum.Parse(typeof(AggregationMechanism), reader.ReadString());

            return s;
        }
    }
}
