/*
 * Reads a board export JSON and turns each card into a flat string dictionary that the plan
 * importer can consume. Load deserializes the file into the plain classes below. GetDataFromJson
 * then walks every card and looks up its list, members and checklists in the board's own
 * collections by id. Labels, checklist items and attachments are each encoded as "<name=value>"
 * entries joined by ";". Archived cards are dropped or adjusted according to the advanced
 * settings. The entity constructors start with empty strings and lists, so fields absent from the
 * JSON stay empty rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using DataTable = System.Data.DataTable;
using System.Reflection;
using System.Data;
using ClosedXML.Excel;
using System.Xml.Serialization;
using PlannerLib.UI.Utility;

namespace PlannerLib.UI.Utility
{
  public class TrelloBoard {
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    public string name { get; set; }
    public List<TrelloCard> cards;
    public List<TrelloLabel> labels;
    public List<TrelloList> lists;
    public List<TrelloMember> members;
    public List<TrelloChecklist> checklists;
    /// <summary>
    /// Shared by every caller of Load so that concurrent reads of the same export run one at a
    /// time; only the read and deserialize step is guarded.
    /// </summary>
    private static readonly object myLock = new object();

    public TrelloBoard() {
      cards = new List<TrelloCard>();
      labels = new List<TrelloLabel>();
      lists = new List<TrelloList>();
      members = new List<TrelloMember>();
      checklists = new List<TrelloChecklist>();
    }

    /// <summary>
    /// A missing file yields a fresh board with empty collections, so GetDataFromJson then returns
    /// an empty list instead of throwing.
    /// </summary>
    public static TrelloBoard Load(string jsonPath) {
      lock (myLock) {
        var loadedObj = new TrelloBoard();
        if (File.Exists(jsonPath))
          loadedObj = JsonConvert.DeserializeObject<TrelloBoard>(File.ReadAllText(jsonPath));
        return loadedObj;
      }
    }
    /// <summary>
    /// Produces one dictionary per kept card with the keys taskName, taskDescription,
    /// trelloBoardName, progressStatus, bucketName, assignedMembers, dueDate, labels, checkList and
    /// attachments.
    /// </summary>
    public static List<Dictionary<string, string>> GetDataFromJson(string jsonPath) {
      var result = new List<Dictionary<string, string>>();
      var board = Load(jsonPath);
      var pmSettings = PM_Settings.Load();
      var pmAdvSetting = PM_AdvancedSettings.Load();

      foreach(var card in board.cards) {
        var dict = new Dictionary<string, string>();
        dict["taskName"]   = card.name;
        // The description is kept when badges reports one, or when badges is absent and desc is
        // not the literal "taskDescription". For example, badges.description = false gives an
        // empty string even if desc has text.
        dict["taskDescription"] = (card.badges != null && card.badges.description) || (card.badges == null && !card.desc.Equals("taskDescription")) ? card.desc : string.Empty;
        dict["trelloBoardName"] = board.name;
        dict["progressStatus"] = "To do";
        // A card counts as archived if it is closed itself or if its list is closed; the list
        // check below only runs when the card is still open.
        var isClosed = card.closed;

        var bucket = board.lists.FirstOrDefault(a => a.id.Equals(card.idList));
        if (bucket != null)
        {
          dict["bucketName"] = bucket.name;

          if (!isClosed)
            isClosed = bucket.closed;
        }
        else
        {
          dict["bucketName"] = "None";
        }

        var assgnMems = new List<string>();
        foreach (var memberId in card.idMembers)
        {
          // Unknown member ids produce null here; the join below filters them out, so "a;;b" never
          // appears.
          assgnMems.Add(board.members.FirstOrDefault(a => a.id.Equals(memberId))?.fullName);
        }

        dict["assignedMembers"] = String.Join(";", assgnMems.Where(a => !String.IsNullOrEmpty(a)));
        // A null due date leaves the value null; otherwise DateTime.ToString formats it with the
        // current culture.
        dict["dueDate"]  = card.due?.ToString();

        var labelColors = new List<string>();
        try
        {
          // Each label resolves in this order: an empty color becomes "Unlabeled", the settings
          // mapping may replace it, and the lowercased result is then looked up in
          // LabelColorCodes. For example, a label with color "green" and no name yields "<-=" +
          // Globals.COLOR_GREEN + ">". Colors with no code are logged and skipped, and an
          // exception keeps the labels added so far. The color is written back onto the loaded
          // label object.
          foreach (var l in card.labels)
          {
            l.color = String.IsNullOrEmpty(l.color) ? "Unlabeled" : l.color;
            if (pmSettings.TrelloLabelColorMapping.ContainsKey(l.color))
            {
              l.color = pmSettings.TrelloLabelColorMapping[l.color];
            }
            if (LabelColorCodes.ContainsKey(l.color.ToLower()))
              labelColors.Add("<" + (String.IsNullOrEmpty(l.name) ? "-" : l.name) + "=" + LabelColorCodes[l.color.ToLower()] + ">");
            else
            {
              Log.Error("TrelloLabelColorMapping:: Color not mapped correctly. Color = " + l.color + "=" + (String.IsNullOrEmpty(l.name) ? "" : "; LabelName = " + l.name));
            }
          }
        }
        catch (Exception ex)
        {
          Log.Error("Error while processing labels.");
          Log.Error(ex);
        }

        dict["labels"]  = String.Join(";", labelColors);

        var cl = new List<string>();
        try
        {
          foreach (var id in card.idChecklists)
          {
            var chkLst = board.checklists.FirstOrDefault(a => a.id.Equals(id));
            if (chkLst != null)
            {
              foreach (var c in chkLst.checkItems)
              {
                // The state is compared case-insensitively, so "Complete" and "complete" both give
                // X and any other state gives O, as in "<Buy milk=X>".
                cl.Add("<" + c.name + "=" + (c.state.ToLower().Equals("complete") ? "X" : "O") + ">");
              }
            }
          }
        }
        catch (Exception ex)
        {
          Log.Error("Error occurred while processing checklist.");
          Log.Error(ex);
        }
        dict["checkList"]  = string.Join(";", cl);

        var attachments = new List<string>();
        try
        {
          foreach (var a in card.attachments)
          {
            // Each attachment becomes "<name=url>", with no escaping of "=", ";" or ">" inside
            // either part.
            attachments.Add("<" + a.name + "=" + a.url + ">");
          }
        }
        catch (Exception ex)
        {
          Log.Error("Error while processing attachment.");
          Log.Error(ex);
        }
        dict["attachments"]  = String.Join(";", attachments);

        // Archived cards are omitted unless IncludeArchivedCards is set. When included, they can
        // be marked Completed and moved to ClosedBucketName, or to "Closed" when that name is
        // empty.
        if (isClosed)
        {
          if (pmAdvSetting.IncludeArchivedCards)
          {
            if (pmAdvSetting.MarkArchivedCardsAsCompleted)
            {
              dict["progressStatus"] = "Completed";
            }
            if (pmAdvSetting.MoveArchivedCardsToBucket)
            {
              dict["bucketName"] = String.IsNullOrEmpty(pmAdvSetting.ClosedBucketName) ? "Closed" : pmAdvSetting.ClosedBucketName;
            }

            result.Add(dict);
          }
        }
        else
        {
          result.Add(dict);
        }
      }
      return result;
    }

    /// <summary>
    /// Fills the shared map with six lowercase color keys on the first access that finds it empty,
    /// then returns that same instance on later accesses; the fill is not done under a lock.
    /// </summary>
    public static Dictionary<string, string> LabelColorCodes
    {
      get
      {
        if (_labelColorCodes.Keys.Count == 0)
        {
          _labelColorCodes["green"] = Globals.COLOR_GREEN;
          _labelColorCodes["yellow"] = Globals.COLOR_YELLOW;
          _labelColorCodes["orange"] = Globals.COLOR_ORANGE;
          _labelColorCodes["red"] = Globals.COLOR_RED;
          _labelColorCodes["purple"] = Globals.COLOR_PURPLE;
          _labelColorCodes["blue"] = Globals.COLOR_BLUE;
        }
        return _labelColorCodes;
      }
    }

    /// <summary>
    /// Backing store for LabelColorCodes, shared by all calls for the life of the process.
    /// </summary>
    private static Dictionary<string, string> _labelColorCodes = new Dictionary<string, string>();


  }

  /// <summary>
  /// Deserialization target for one card; GetDataFromJson reads name, desc, badges, closed, idList,
  /// idMembers, due, labels, idChecklists and attachments.
  /// </summary>
  public class TrelloCard
  {
    public string name;
    public string desc;
    public bool description { get; set; }
    public bool dueComplete { get; set; }
    public string idBoard;
    public string idList;
    public Nullable<DateTime> due { get; set; }
    public List<string> idLabels;
    public List<string> idChecklists;
    public List<string> idMembers;
    public List<TrelloLabel> labels;
    public List<TrelloAttachment> attachments;
    public TrelloBadges badges { get; set; }
    public bool closed { get; set; }

    public TrelloCard() : base()
    {
      name = string.Empty;
      desc = string.Empty;
      idBoard = string.Empty;
      idList = string.Empty;
      idLabels = new List<string>();
      idChecklists = new List<string>();
      idMembers = new List<string>();
      labels = new List<TrelloLabel>();
      attachments = new List<TrelloAttachment>();
    }
  }

  /// <summary>
  /// Only description is read, at the taskDescription step, to decide whether desc is kept.
  /// </summary>
  public class TrelloBadges
  {
    public bool description { get; set; }
  }

  public class TrelloLabel
  {

    public string name;
    public string id;
    public string idBoard;
    public string color;

    public TrelloLabel() : base()  {
      name = string.Empty;
      id = string.Empty;
      idBoard = string.Empty;
      color = string.Empty;
    }
  }

  /// <summary>
  /// A closed list makes every card in it count as archived.
  /// </summary>
  public class TrelloList
  {

    public string name;
    public string id;
    public string idBoard;

    public bool closed { get; set; }

    public TrelloList() : base() {
      name = string.Empty;
      id = string.Empty;
      idBoard = string.Empty;
    }
  }

  public class TrelloAttachment {
    public string name;
    public string url;

    public TrelloAttachment() : base() {
      name = string.Empty;
      url = string.Empty;
    }
  }

  public class TrelloChecklist {
    public string name;
    public string id;
    public string idBoard;
    public string idCard;
    public string pos;
    public List<TrelloCLItem> checkItems;

    public TrelloChecklist() : base() {
      name = string.Empty; id = string.Empty; idBoard = string.Empty;idCard = string.Empty;pos = string.Empty;
      checkItems = new List<TrelloCLItem>();
    }
  }

  /// <summary>
  /// State is matched against "complete" to choose between X and O.
  /// </summary>
  public class TrelloCLItem {
    public string state;
    public string idChecklist;
    public string id;
    public string name;
    public string pos;

    public TrelloCLItem() : base() {
      state = string.Empty;idChecklist = string.Empty;id = string.Empty;name = string.Empty;pos = string.Empty;
    }
  }

  public class TrelloMember {
    public string id;
    public string username;
    public string fullName;
    public string url;

    public TrelloMember() : base() {
      id = string.Empty;username = string.Empty;fullName = string.Empty;url = string.Empty;
    }
  }
}
