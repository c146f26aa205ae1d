/*
 * Parses the approved-email field exclusion setting from the message catalog into a lookup of
 * excluded field names per object.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Settings;

namespace SeltaVo.Utils
{
	public class EmailFieldHelpers
	{
        /// <summary>
        /// Splits entries on ";;" and each entry on ".", lower-cases both names and skips entries
        /// that lack both parts. For example, "Account.Name;;Account.Phone;;Bad" gives account →
        /// {name, phone}. Dotted parts after the second are ignored.
        /// </summary>
        public static Dictionary<string, HashSet<string>> GetEmailFieldExclusions()
        {
            string emailFieldExclusions = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_FIELD_EXCLUSIONS, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL);
            Dictionary<string, HashSet<string>> emailFieldExclusionsDict = new Dictionary<string, HashSet<string>>();
            if (!string.IsNullOrEmpty(emailFieldExclusions))
            {
                string[] exclusions = emailFieldExclusions.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string exclusion in exclusions)
                {
                    string[] objectFieldPair = exclusion.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                    if (objectFieldPair.Length > 1)
                    {
                        string objName = objectFieldPair[0].ToLower();
                        string fieldName = objectFieldPair[1].ToLower();
                        if (!emailFieldExclusionsDict.ContainsKey(objName))
                        {
                            emailFieldExclusionsDict.Add(objName, new HashSet<string>());
                        }
                        emailFieldExclusionsDict[objName].Add(fieldName);
                    }
                }
            }
            return emailFieldExclusionsDict;
        }
	}
}
