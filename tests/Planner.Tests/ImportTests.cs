/*
 * Tests the Planner import path end to end. One workbook row is written with ClosedXML, read back
 * by two readers that must agree, and passed to PlannerManager.ImportTasks. The resulting task,
 * details and buckets are then read back through GraphApi. A second test turns on plan creation in
 * the saved settings and restores the defaults afterwards. A third test turns a Trello board JSON
 * and Trello sheet rows into the dictionaries used for task import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Microsoft.Graph;
using PlannerAddIn;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib;
using PlannerLib.Consent;
using PlannerLib.UI.Utility;
using Xunit;

namespace Planner.Tests
{
    /// <summary>
    /// xUnit runs classes in the same named collection one at a time. These tests create plans and
    /// save settings that other tests in the collection also see.
    /// </summary>
    [Collection("Planner")]
    public class ImportTests
    {
        [Fact]
        public void WorkbookRowsImportAsTasks()
        {
            Plan plan = StandIn.NewPlan("Import");
            // Label 1 must be named before the import, because the Categories cell gives one label
            // by name rather than by number.
            GraphApi.UpdateProjectDetails(GraphApi.GetProjectDetails(plan.PlanId), new PlannerPlanDetails { CategoryDescriptions = new PlannerCategoryDescriptions { Category1 = "Vendor" } });
            string notes = Path.Combine(Path.GetTempPath(), "notes.txt");
            // The notes file's URI goes into the attachments cell. The import is expected to store
            // it as a reference under the plan's group rather than at its local path.
            System.IO.File.WriteAllText(notes, "notes");
            string path = Path.Combine(Path.GetTempPath(), "import.xlsx");
            using (var workbook = new XLWorkbook())
            {
                IXLWorksheet sheet = workbook.AddWorksheet("Tasks");
                string[] headers = { Constants_Headers.PlanHeader, Constants_Headers.BucketHeader, Constants_Headers.TaskHeader, Constants_Headers.TaskDescriptionHeader, Constants_Headers.AssignToHeader,
                    Constants_Headers.StartDateHeader, Constants_Headers.DueDateHeader, Constants_Headers.PercentCompleteHeader, Constants_Headers.PriorityHeader, Constants_Headers.CategoriesHeader,
                    Constants_Headers.ChecklistHeader, Constants_Headers.AttachmentsHeader, Constants_Headers.ShowOnCardHeader };
                // Each value matches the header at the same index. The cell text formats are:
                // quoted comma-separated categories, checklist items written as "title" <flag>,
                // and attachments written as "alias" <link>. The third checklist item has no flag
                // and is expected to come out unchecked.
                object[] values = { "Import", "Design", "Draft spec", "Write the first draft", "Adele Vance", new DateTime(2024, 5, 1), new DateTime(2024, 5, 10), "In Progress", "Urgent", "\"Category 2\", \"Vendor\"",
                    "\"Buy paper\" <True>, \"Print\" <False>, \"Staple\"", "\"Spec\" <https://example.com/spec.docx>, \"Notes\" <" + new Uri(notes) + ">", "Checklist" };
                for (int i = 0; i < headers.Length; i++)
                {
                    sheet.Cell(1, i + 1).Value = headers[i];
                    // ClosedXML cells are 1-based, so row 1 holds the headers and row 2 holds the
                    // task.
                    sheet.Cell(2, i + 1).Value = values[i];
                }
                workbook.SaveAs(path);
            }

            // Both readers must return the same column list and the same checklist text, so the
            // import sees identical rows whichever reader produced them.
            List<Dictionary<string, string>> rows = ExcelHelper.GetDataFromExcel(path, "Tasks", false, out List<string> columns);
            List<Dictionary<string, string>> epplusRows = EPPlus.GetDataFromExcel(path, "Tasks", false, out List<string> epplusColumns);
            Assert.Equal(columns, epplusColumns);
            Assert.Equal(rows[0][Constants_Headers.ChecklistHeader], epplusRows[0][Constants_Headers.ChecklistHeader]);

            // ImportTasks returns one status dictionary per row, so Single() also checks that
            // exactly one row was imported. The progress callback is ignored here.
            var status = PlannerManager.ImportTasks(rows, r => { }).Single();

            Assert.Equal("Task successfully created", status[Constants_Headers.StatusHeader]);
            PlannerTask2 task = GraphApi.GetTasks(plan.PlanId, null).Single();
            Assert.Equal("Design", GraphApi.GetBuckets(plan.PlanId).Single().Name);
            Assert.Equal(new[] { StandIn.User("Adele").Id }, task.Assignments.Select(a => a.Key));
            Assert.Equal(50, task.PercentComplete);
            Assert.Equal(1, task.Priority);
            Assert.Equal(new DateTime(2024, 5, 10), task.DueDateTime.Value.Date);
            // A label is given by its number or by its name on the plan ("Vendor" is label 1).
            Assert.Equal(new List<int> { 1, 2 }, task.GetAppliedCategories());
            PlannerTaskDetails details = GraphApi.GetTaskDetail(task.Id, true);
            Assert.Equal("Write the first draft", details.Description);
            // The checklist is keyed by item id, so titles are compared after sorting rather than
            // in insertion order.
            Assert.Equal(new[] { "Buy paper:True", "Print:False", "Staple:False" }, details.Checklist.Select(c => c.Value.Title + ":" + c.Value.IsChecked).OrderBy(t => t));
            Assert.Equal("Spec", details.References["https://example.com/spec.docx"].Alias);
            Assert.Contains(details.References, r => r.Value.Alias == "Notes" && r.Key.Contains("/groups/" + plan.GroupId + "/"));
            Assert.Equal(PlannerPreviewType.Checklist, details.PreviewType);
            // Besides the status text, the status row carries the resolved task under the changes
            // column. Its progress is stored in the form "InProgress", and the assignee keeps the
            // name as written in the sheet.
            var resolved = (ResolvedTaskWrapper)status[Constants_Headers.ChangesHeader];
            Assert.Equal("InProgress", resolved.Progress);
            Assert.Equal("Adele Vance", resolved.assignedTo);
        }

        [Fact]
        public void RowsOfANewPlanAssigningOnePersonByMail_ThePlanIsCreatedWithEachMemberOnce()
        {
            // The import is expected to create the missing plan "Offsite" only while this setting
            // is on. The finally block saves default settings so that later tests do not create
            // plans.
            PM_AdvancedSettings.Save(new PM_AdvancedSettings { CreateNewPlanIfNotExists = true });
            try
            {
                var rows = new[] { "Book hall", "Print menus" }.Select(t => new Dictionary<string, string> { [Constants_Headers.PlanHeader] = "Offsite", [Constants_Headers.BucketHeader] = "Prep",
                    [Constants_Headers.TaskHeader] = t, [Constants_Headers.AssignToHeader] = "adele@contoso.com;megan@contoso.com" }).ToList();
                // The sheet's other columns, empty.
                string[] empty = { Constants_Headers.TaskDescriptionHeader, Constants_Headers.StartDateHeader, Constants_Headers.DueDateHeader, Constants_Headers.CategoriesHeader,
                    Constants_Headers.ChecklistHeader, Constants_Headers.AttachmentsHeader, Constants_Headers.ShowOnCardHeader };
                // Every other column the sheet would have is present but empty, as a read workbook
                // row would be.
                rows.ForEach(r => empty.ToList().ForEach(h => r[h] = ""));

                // Both rows name the same new plan and the same two addresses. The membership
                // check below expects two members, so the second row must not add the people
                // again.
                Assert.Equal(new[] { "Task successfully created", "Task successfully created" }, PlannerManager.ImportTasks(rows, r => { }).Select(s => s[Constants_Headers.StatusHeader]));
                Plan plan = GraphApi.GetAllPlans(false, null).Single(p => p.DisplayName == "Offsite");
                Assert.Equal(new[] { "Adele Vance", "megan" }, GraphApi.GetGroupMembers(plan.GroupId).Select(u => u.DisplayName).OrderBy(n => n));
            }
            finally
            {
                PM_AdvancedSettings.Save(new PM_AdvancedSettings());
            }
        }

        [Fact]
        public void TrelloBoardAndSheetsResolveToTaskRows()
        {
            string board = Path.Combine(Path.GetTempPath(), "board.json");
            // The card links to its list, members and checklist by their ids.
            System.IO.File.WriteAllText(board, @"{ ""name"": ""Team"", ""lists"": [ { ""id"": ""l1"", ""name"": ""Doing"" } ],
                ""members"": [ { ""id"": ""m1"", ""fullName"": ""Adele Vance"" } ],
                ""checklists"": [ { ""id"": ""c1"", ""checkItems"": [ { ""name"": ""Call"", ""state"": ""complete"" } ] } ],
                ""cards"": [ { ""name"": ""Plan trip"", ""desc"": ""Book it"", ""idList"": ""l1"", ""idMembers"": [ ""m1"" ], ""idChecklists"": [ ""c1"" ],
                    ""labels"": [ { ""name"": ""Hot"", ""color"": ""red"" } ], ""attachments"": [ { ""name"": ""Map"", ""url"": ""https://example.com/map"" } ] } ] }");

            var card = TrelloBoard.GetDataFromJson(board).Single();

            Assert.Equal("Doing", card["bucketName"]);
            Assert.Equal("Adele Vance", card["assignedMembers"]);
            // Expected formats: a label becomes <name=Category n>, a completed checklist item is
            // marked with X, and an attachment becomes <name=url>.
            Assert.Equal("<Hot=Category 1>", card["labels"]);
            Assert.Equal("<Call=X>", card["checkList"]);
            Assert.Equal("<Map=https://example.com/map>", card["attachments"]);

            // Sheet rows are joined to their checklist rows by IdCard. The space-separated members
            // are expected back comma-joined, and the colour labels as quoted category names.
            var cards = new List<Dictionary<string, string>> { new Dictionary<string, string> { ["IdCard"] = "1", ["Name"] = "Plan trip", ["Desc"] = "Book it", ["Priority"] = "Low", ["Members"] = "adele alex", ["List"] = " Doing ", ["Start date"] = "", ["Labels"] = "green purple" } };
            var checklists = new List<Dictionary<string, string>> { new Dictionary<string, string> { ["IdCard"] = "1", ["Checklist"] = "Call", ["CheckedPct"] = "100" } };
            var task = TrelloExcel.ResolveTrelloCards(cards, checklists, new List<Dictionary<string, string>>()).Single();
            Assert.Equal("adele,alex", task["Assigned to"]);
            Assert.Equal("\"Category 4\" \"Category 6\"", task["Category"]);
            // A checklist row with CheckedPct 100 is expected to carry the "_with_check" marker
            // after its quoted title.
            Assert.Equal("\"Call\"|\"_with_check\"", task["Custom2-List"]);
        }
    }
}
