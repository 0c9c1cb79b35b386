/*
 * Defines JSON-shaped records for an exchange of Sage commands and their results, plus a private
 * string helper that derives each record's subSection from its recordId. SageRequests wraps a list
 * of SageRequest with a status, message and fileid, and SageReplies pairs a fileid with a list of
 * SageReply. SageRequest and SageReply both format themselves as one-line summaries, and SageReply
 * can also dump all of its fields. SageRequestTypes names the operation kinds carried in typ,
 * typNext and typTest.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace WebSite.Sage100
{
    public static class SageCommon
    {
        /// <summary>
        /// Returns the part of input before the first occurrence of upto. A null input comes back
        /// as null, with no exception.
        /// </summary>
        private static string LeftUpToChar(this string input, string upto)
        {
            if (input == null) return input;
            var splitAt = input.IndexOf(upto);
            // Because the test is greater than zero, a separator at index 0 keeps the whole input,
            // as does a missing one. For example, "X∖Y" gives "X", while "∖Y" and "XY" come back
            // unchanged.
            if (splitAt > 0) return input.Substring(0, splitAt);
            return input;
        }

        public class SageRequests
        {
            public string status;
            public string message;
            public string fileid;
            public List<SageRequest> requests;
        }

        public class SageRequest
        {
            // This class is used to populate JSON when returning from a web method
            public string cmdid;
            public string section;
            /// <summary>
            /// Computed on every read rather than stored, so it always follows the current
            /// recordId.
            /// </summary>
            public string subSection { get => SageCommon.LeftUpToChar(recordId, "∖"); }
            public string recordId;
            public string id;
            public SageRequestTypes typ;
            public string obj;
            public string name;
            public SageRequestTypes typNext;
            public string nameNext;
            public SageRequestTypes typTest;
            public string nameTest;
            public string loopTest;
            public string[] args;
            public string success;
            public string failure;
            public string store;

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                // For example, recordId "R1", cmdid "5", obj "Order", typ GetProperty, name
                // "Total", args ["a","b"], section "S" and id "7" give "R1 (#5):
                // Order.GetProperty(Total,a,b)  S 7". When args is null, the comma and argument
                // list are left out.
                sb.AppendFormat("{0} (#{1}): ", recordId, cmdid);
                sb.Append(obj);
                sb.Append(".");
                sb.Append(typ);
                sb.Append("(");
                sb.Append(name);
                if (args != null)
                {
                    sb.Append(",");
                    sb.Append(string.Join(",", args));
                }
                sb.Append(")  ");
                sb.Append(section);
                sb.Append(" ");
                sb.Append(id);
                return sb.ToString();
            }
        }

        public class SageReplies
        {
            // This class is used to populate JSON when returning from a web method
            public string fileid;
            public List<SageReply> replies;
        }

        public class SageReply
        {
            // This class is used to populate JSON when returning from a web method
            public string cmdid;
            public string section;
            public string subSection { get => SageCommon.LeftUpToChar(recordId, "∖"); }
            public string recordId;
            public string id;
            public SageRequestTypes typ;
            public string obj;
            public string name;
            public int loopCounter;
            public object result;
            public string lastErrorMsg;
            public string exception;
            public string[] inputArgs;
            public string[] returnArgs;

            public string AllProperties()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("cmdid={0}; ", cmdid);
                sb.AppendFormat("section={0}; ", section);
                sb.AppendFormat("subSection={0}; ", subSection);
                sb.AppendFormat("recordId={0}; ", recordId);
                sb.AppendFormat("id={0}; ", id);
                sb.AppendFormat("typ={0}; ", typ);
                sb.AppendFormat("obj={0}; ", obj);
                sb.AppendFormat("name={0}; ", name);
                sb.AppendFormat("loopCounter={0}; ", loopCounter);
                sb.AppendFormat("result={0}; ", result);
                sb.AppendFormat("lastErrorMsg={0}; ", lastErrorMsg);
                sb.AppendFormat("exception={0}; ", exception);
                // Null arrays are written as the literal text null, so every key still appears in
                // the dump and an absent array is told apart from an empty one, which prints as
                // "inputArgs=; ".
                if (inputArgs != null)
                    sb.AppendFormat("inputArgs={0}; ", string.Join(",", inputArgs));
                else
                    sb.AppendFormat("inputArgs=null; ");
                if (returnArgs != null)
                    sb.AppendFormat("returnArgs={0}", string.Join(",", returnArgs));
                else
                    sb.AppendFormat("returnArgs=null");
                return sb.ToString();
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0} (#{1}): ", recordId, cmdid);
                sb.Append(obj);
                sb.Append(".");
                sb.Append(typ);
                sb.Append("(");
                sb.Append(name);
                if (inputArgs != null)
                {
                    sb.Append(",");
                    sb.Append(string.Join(",", inputArgs));
                }
                sb.Append(")  ");
                sb.Append(section);
                sb.Append(" ");
                sb.Append(id);
                // The error goes on a second line, after a platform newline, only when
                // lastErrorMsg is set. Otherwise the output matches the one-line form of
                // SageRequest.ToString.
                if (lastErrorMsg != null)
                {
                    sb.AppendLine();
                    sb.Append("Error: " + lastErrorMsg);
                }
                return sb.ToString();
            }
        }

        public enum SageRequestTypes
        {
            /// <summary>
            /// Unknown comes first, so it has the value 0 and is what an enum field holds when
            /// nothing sets it.
            /// </summary>
            Unknown,
            InvokeMethodByRef,
            InvokeMethod,
            GetProperty,
            SetProperty,
            Dispose,
            GetSetting,
            GetFileInfo,
        }
    }
}
