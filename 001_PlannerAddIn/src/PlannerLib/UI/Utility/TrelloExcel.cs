/*
 * Flattens exported Trello rows into task rows keyed by import column names such as Task name,
 * Bucket name and Category. ResolveTrelloCards builds one output dictionary per card, keeping the
 * input order. It joins the checklists and attachments to each card by IdCard, and maps labels to
 * codes through TrelloBoard.LabelColorCodes. Fields with many values are packed into quoted
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ClosedXML.Excel;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Win32;
using PlannerLib.Properties;

namespace PlannerLib.UI.Utility
{
    public class TrelloExcel
    {
        /// <summary>
        /// Each card needs the keys Name, Desc, Priority, Members, List, Start date, Labels and
        /// IdCard, with List and Labels not null, or the indexers throw. Checklist rows need
        /// IdCard, Checklist and CheckedPct, and attachment rows need IdCard, FileName and Url.
        /// Both lists are scanned in full for every card.
        /// </summary>
        public static List<Dictionary<string, string>> ResolveTrelloCards(List<Dictionary<string, string>> cards, List<Dictionary<string, string>> checklists, List<Dictionary<string, string>> attachments)
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            foreach (Dictionary<string, string> c in cards)
            {
                Dictionary<string, string> t = new Dictionary<string, string>();
                


                t["Task name"] = c["Name"];
                t["Short Description"] = c["Desc"];
                t["Priority"] = c["Priority"];
                
                if(c["Members"] != null)
                {
                    // trello uses space separator
                    t["Assigned to"] = string.Join(",", c["Members"]?.Trim().Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries));
                }
                else
                {
                    t["Assigned to"] = null;
                }
                
                
                t["Bucket name"] = c["List"].Trim();
                t["Start date"] = c["Start date"];

                List<string> _labelColorsWithStyleFormat = new List<string>();
                // Labels are looked up in lower case, and labels missing from the table are
                // dropped. For example, "Green blue" with only green known gives a single quoted
                // code.
                foreach(var v in c["Labels"].Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if(TrelloBoard.LabelColorCodes.ContainsKey(v.ToLower()))
                    {
                        _labelColorsWithStyleFormat.Add("\"" + TrelloBoard.LabelColorCodes[v.ToLower()] + "\"");
                    }
                }

                t["Category"] = string.Join(" ", _labelColorsWithStyleFormat);
                

                List<string> _isCompleteChecklist = new List<string>();
                foreach (var _cList in checklists)
                {
                    if (_cList["IdCard"].Equals(c["IdCard"]))
                    {
                        // A checklist "QA" at "100" becomes "QA"|"_with_check", and any other
                        // percentage gives "QA"|"". Entries are joined with a comma and a space.
                        _isCompleteChecklist.Add("\"" + _cList["Checklist"] + "\"|\"" + (_cList["CheckedPct"].Equals("100") ? "_with_check" : "") + "\"");
                    }
                }

                t["Custom2-List"] = string.Join(", ", _isCompleteChecklist);

                List<string> _cardAttachments = new List<string>();
                foreach (var _attach in attachments)
                {
                    if (_attach["IdCard"].Equals(c["IdCard"]))
                    {
                        // Each attachment becomes "name"|"url", and entries are joined by a comma
                        // with no space.
                        _cardAttachments.Add("\""+_attach["FileName"]+"\"|\""+_attach["Url"]+"\"");
                    }
                }
                t["Custom3-Attachment-String"] = string.Join(",", _cardAttachments);

                result.Add(t);
            }
            
            return result;

        }
    }
}
