/*
 * Stores a planner's field template as JSON inside a free-text description and reads it back.
 * GetDescriptionForCustomSettings serializes a PlannerCustomSettings with Newtonsoft.Json behind a
 * "### ### ###" marker. GetCustomSettingsFromDescription splits on that marker and deserializes
 * the JSON part, and GetCustomFieldsFromDescription builds on it to return just the custom fields.
 * The template holds CustomField entries, whose FieldSetting can also name a SQL column type, and
 * PlannerField entries, which carry the slimmer FieldSetting2. CloneWrapper builds a partial copy
 * of a settings object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlannerLib.BE
{
    /// <summary>
    /// Root object of the JSON; its single serialized property, plannerTemplate, holds all template
    /// data.
    /// </summary>
    public class PlannerCustomSettings
    {
        private PlannerTemplate template;

        public PlannerTemplate plannerTemplate
        {
            get { return template; }
            set { template = value; }
        }
        /// <summary>
        /// Every instance starts with placeholder id and title, version "1.0.0" and two empty
        /// collections, so callers such as CloneWrapper can add fields at once without null checks.
        /// </summary>
        public PlannerCustomSettings()
        {
            plannerTemplate = new PlannerTemplate();
            plannerTemplate.Id = "PlannerID";
            plannerTemplate.Title = "PlannerTitle";
            plannerTemplate.Version = "1.0.0";
            plannerTemplate.CustomFields = new System.Collections.ObjectModel.ObservableCollection<CustomField>();
            plannerTemplate.PlannerFields = new System.Collections.ObjectModel.ObservableCollection<PlannerField>();
        }

        /// <summary>
        /// A null or empty description skips parsing and returns the default instance built by the
        /// constructor.
        /// </summary>
        public static PlannerCustomSettings GetCustomSettingsFromDescription(string description)
        {

            PlannerCustomSettings plannerCustomSettings = new PlannerCustomSettings();

            if (!string.IsNullOrEmpty(description))
            {
                // RemoveEmptyEntries drops the empty piece before a leading marker. Text written
                // by GetDescriptionForCustomSettings (marker, two newlines, JSON) therefore splits
                // into one piece, and index 0 is parsed. With user text before the marker there
                // are two pieces, and the second is parsed. With no marker at all, the whole
                // description is parsed as JSON.
                string[] contentOnly = description.Split(new string[] { "### ### ###" }, StringSplitOptions.RemoveEmptyEntries);

                // A JSON literal null deserializes to null, which is returned as is;
                // GetCustomFieldsFromDescription checks for that case.
                plannerCustomSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<PlannerCustomSettings>(contentOnly.Length>1? contentOnly[1]: contentOnly[0]);
            }

            return plannerCustomSettings;
        }


        /// <summary>
        /// Returns a new List, so adding or removing entries leaves the parsed template unchanged,
        /// though the CustomField objects are the deserialized ones. It is empty when the
        /// description is empty or no custom fields were parsed.
        /// </summary>
        public static List<CustomField> GetCustomFieldsFromDescription(string description)
        {

            List<CustomField> CustomFields = new List<CustomField>();
            if (!string.IsNullOrEmpty(description))
            {
                PlannerCustomSettings plannerCustomSettings = PlannerCustomSettings.GetCustomSettingsFromDescription(description);

                if(plannerCustomSettings !=null && plannerCustomSettings.plannerTemplate!=null && plannerCustomSettings.plannerTemplate.CustomFields != null)
                {
                    CustomFields = plannerCustomSettings.plannerTemplate.CustomFields.ToList();
                }
                
            }

                return CustomFields;
        }

        /// <summary>
        /// Output is the marker, two Environment.NewLine sequences, then the JSON: the layout
        /// GetCustomSettingsFromDescription reads back at index 0. Properties marked JsonIgnore,
        /// such as UnitValue, are left out. A null argument gives an empty string.
        /// </summary>
        public static string GetDescriptionForCustomSettings(PlannerCustomSettings customSettings)
        {
            string description = string.Empty;

            if (customSettings != null)
            {
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(customSettings);
                description = "### ### ###" + System.Environment.NewLine + System.Environment.NewLine + json;
            }

            return description;
        }

        /// <summary>
        /// Each custom field gets a new CustomField and FieldSetting with only DisplayName, Id,
        /// FieldType, IsRequired, Options, IsExpression, DefaultValue and ExpressionText set.
        /// Description, Weight, IsPlannerField, MappedPlannerAttribute, FillMode and the runtime
        /// values are not carried over, and Options is the same list object as the source's.
        /// Planner fields are added by reference, and the template's Id, Title and Version stay at
        /// the constructor placeholders. A null argument returns fresh default settings.
        /// </summary>
        public static PlannerCustomSettings CloneWrapper(PlannerCustomSettings customSettings)
        {
            PlannerCustomSettings customSettingsClone = new PlannerCustomSettings();
            if (customSettings != null)
            {

                foreach (CustomField customField in customSettings.plannerTemplate.CustomFields)
                {
                    customSettingsClone.plannerTemplate.CustomFields.Add(new CustomField() { DisplayName = customField.DisplayName, Id = customField.Id, FieldSetting = new FieldSetting() { FieldType = customField.FieldSetting.FieldType, IsRequired = customField.FieldSetting.IsRequired, Options = customField.FieldSetting.Options, IsExpression = customField.FieldSetting.IsExpression, DefaultValue = customField.FieldSetting.DefaultValue, ExpressionText = customField.FieldSetting.ExpressionText} });
                }

                foreach (PlannerField plannerField in customSettings.plannerTemplate.PlannerFields)
                {
                    customSettingsClone.plannerTemplate.PlannerFields.Add(plannerField);
                }
            }
            return customSettingsClone;
        }

        

    }
    /// <summary>
    /// Plain data holder serialized as plannerTemplate; its two ObservableCollections raise change
    /// notifications when items are added or removed.
    /// </summary>
    public class PlannerTemplate
    {

        private string version;
        private string id;
        private string title;
        private string description;
        private System.Collections.ObjectModel.ObservableCollection<CustomField> customFields;
        private System.Collections.ObjectModel.ObservableCollection<PlannerField> plannerFields;

        public string Version
        {
            get { return version; }
            set { version = value; }
        }
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<CustomField> CustomFields
        {
            get { return customFields; }
            set { customFields = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<PlannerField> PlannerFields
        {
            get { return plannerFields; }
            set { plannerFields = value; }
        }
    }

    /// <summary>
    /// One user-defined field; Id, DisplayName, Description and FieldSetting go into the JSON,
    /// while the two value properties below stay in memory only.
    /// </summary>
    public class CustomField
    {
        private string id;
        private string displayName;
        private string description;
        private FieldSetting fieldSetting;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public FieldSetting FieldSetting
        {
            get { return fieldSetting; }
            set { fieldSetting = value; }
        }

        /// <summary>The value a task window holds for this field (not part of the settings).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public object UnitValue { get; set; }

        /// <summary>The value as the saved task resolves it (not part of the settings).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public object ResolvedUnitValue { get; set; }
    }

    /// <summary>
    /// Settings for a CustomField, including how it maps onto a planner attribute and which SQL
    /// column type stores it.
    /// </summary>
    public class FieldSetting
    {
        private int weight;
        private string fieldType;
        private string expressionText;
        private string defaultValue;
        private List<string> options;
        private bool isPlannerField;
        private string mappedPlannerAttribute;
        private string fillMode;
        private bool isExpression;
        private bool isRequired;

        public int Weight
        {
            get { return weight; }
            set { weight = value; }
        }
        public string FieldType
        {
            get { return fieldType; }
            set { fieldType = value; }
        }
        public string ExpressionText
        {
            get { return expressionText; }
            set { expressionText = value; }
        }
        public string DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }
        public List<string> Options
        {
            get { return options; }
            set { options = value; }
        }
        public bool IsPlannerField
        {
            get { return isPlannerField; }
            set { isPlannerField = value; }
        }
        public string MappedPlannerAttribute
        {
            get { return mappedPlannerAttribute; }
            set { mappedPlannerAttribute = value; }
        }
        public string FillMode
        {
            get { return fillMode; }
            set { fillMode = value; }
        }
        public bool IsExpression
        {
            get { return isExpression; }
            set { isExpression = value; }
        }
        public bool IsRequired
        {
            get { return isRequired; }
            set { isRequired = value; }
        }

        /// <summary>
        /// Compares FieldType with case-sensitive string.Equals: "Text" gives Text, "DateTime"
        /// datetime and "Number" integer. "Boolean" gives bit, except when MappedPlannerAttribute
        /// is "NewAssignments" or "DeletedAssignments". That exception falls through to
        /// nvarchar(200), as does any other type, for example "text" in lower case.
        /// </summary>
        public string GetSqlColumnType()
        {
            string sqlColumnType = "nvarchar(200)";
            if (FieldType.Equals("Text"))
            {
                sqlColumnType = "Text";
            }
            else if (FieldType.Equals("DateTime"))
            {
                sqlColumnType = "datetime";
            }
            else if (FieldType.Equals("Number"))
            {
                sqlColumnType = "integer";
            }
            else if (FieldType.Equals("Boolean") && (!"NewAssignments".Equals(MappedPlannerAttribute) && !"DeletedAssignments".Equals(MappedPlannerAttribute)))
            {
                sqlColumnType = "bit";
            }
            return sqlColumnType;
        }
    }

    /// <summary>
    /// Settings shape used by PlannerField: FieldSetting without IsPlannerField and
    /// MappedPlannerAttribute, and with an object-typed DefaultValue. After deserialization that
    /// value holds whatever JSON value type was stored, not necessarily a string.
    /// </summary>
    public class FieldSetting2
    {
        private int weight;
        private string fieldType;
        private string expressionText;
        private object defaultValue;
        private List<string> options;
        private string fillMode;
        private bool isExpression;
        private bool isRequired;

        public int Weight
        {
            get { return weight; }
            set { weight = value; }
        }
        public string FieldType
        {
            get { return fieldType; }
            set { fieldType = value; }
        }
        public string ExpressionText
        {
            get { return expressionText; }
            set { expressionText = value; }
        }
        public object DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }
        public List<string> Options
        {
            get { return options; }
            set { options = value; }
        }
        public string FillMode
        {
            get { return fillMode; }
            set { fillMode = value; }
        }
        public bool IsExpression
        {
            get { return isExpression; }
            set { isExpression = value; }
        }
        public bool IsRequired
        {
            get { return isRequired; }
            set { isRequired = value; }
        }
    }

    /// <summary>
    /// Entry of PlannerTemplate.PlannerFields; CloneWrapper shares these objects between original
    /// and clone instead of copying them.
    /// </summary>
    public class PlannerField
    {
        private string id;
        private string displayName;
        private string description;
        private FieldSetting2 fieldSetting;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public FieldSetting2 FieldSetting
        {
            get { return fieldSetting; }
            set { fieldSetting = value; }
        }
    }
}
