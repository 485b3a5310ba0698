// Stand-in for the Microsoft.Graph SDK v1-v4 model types (the served 4.54 needs Graph.Core 2.x,
// which is not served). Only the types and members the product calls; plain classes that
// Newtonsoft.Json reads and writes in Graph's JSON shape when names are camel-cased (GraphApi's
// serializer settings). Open types (assignments, checklist, references, order hints) are JSON
// objects keyed by id, where a null value asks the service to remove that key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class Entity
    {
        public string Id { get; set; }
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
    }

    public class Identity
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }

    public class IdentitySet
    {
        public Identity User { get; set; }
        public Identity Application { get; set; }
    }

    public class DirectoryObject : Entity { }

    public class User : DirectoryObject
    {
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string Mail { get; set; }
        public string MailNickname { get; set; }
        public string UserPrincipalName { get; set; }
        public string JobTitle { get; set; }
    }

    public class Group : DirectoryObject
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Mail { get; set; }
        public string MailNickname { get; set; }
        public bool? MailEnabled { get; set; }
        public bool? SecurityEnabled { get; set; }
        public IEnumerable<string> GroupTypes { get; set; }
        public string Visibility { get; set; }
    }

    public class PlannerPlan : Entity
    {
        public string Title { get; set; }
        public string Owner { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public IdentitySet CreatedBy { get; set; }
    }

    public class PlannerCategoryDescriptions
    {
        public string Category1 { get; set; }
        public string Category2 { get; set; }
        public string Category3 { get; set; }
        public string Category4 { get; set; }
        public string Category5 { get; set; }
        public string Category6 { get; set; }
        public string Category7 { get; set; }
        public string Category8 { get; set; }
        public string Category9 { get; set; }
        public string Category10 { get; set; }
        public string Category11 { get; set; }
        public string Category12 { get; set; }
        public string Category13 { get; set; }
        public string Category14 { get; set; }
        public string Category15 { get; set; }
        public string Category16 { get; set; }
        public string Category17 { get; set; }
        public string Category18 { get; set; }
        public string Category19 { get; set; }
        public string Category20 { get; set; }
        public string Category21 { get; set; }
        public string Category22 { get; set; }
        public string Category23 { get; set; }
        public string Category24 { get; set; }
        public string Category25 { get; set; }
    }

    public class PlannerAppliedCategories
    {
        public bool? Category1 { get; set; }
        public bool? Category2 { get; set; }
        public bool? Category3 { get; set; }
        public bool? Category4 { get; set; }
        public bool? Category5 { get; set; }
        public bool? Category6 { get; set; }
        public bool? Category7 { get; set; }
        public bool? Category8 { get; set; }
        public bool? Category9 { get; set; }
        public bool? Category10 { get; set; }
        public bool? Category11 { get; set; }
        public bool? Category12 { get; set; }
        public bool? Category13 { get; set; }
        public bool? Category14 { get; set; }
        public bool? Category15 { get; set; }
        public bool? Category16 { get; set; }
        public bool? Category17 { get; set; }
        public bool? Category18 { get; set; }
        public bool? Category19 { get; set; }
        public bool? Category20 { get; set; }
        public bool? Category21 { get; set; }
        public bool? Category22 { get; set; }
        public bool? Category23 { get; set; }
        public bool? Category24 { get; set; }
        public bool? Category25 { get; set; }
    }

    public class PlannerPlanDetails : Entity
    {
        public PlannerCategoryDescriptions CategoryDescriptions { get; set; }
    }

    public class PlannerBucket : Entity
    {
        public string Name { get; set; }
        public string PlanId { get; set; }
        public string OrderHint { get; set; }
    }

    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum PlannerPreviewType { Automatic, NoPreview, Checklist, Description, Reference }

    public class PlannerTask : Entity
    {
        public string PlanId { get; set; }
        public string BucketId { get; set; }
        public string Title { get; set; }
        public string OrderHint { get; set; }
        public int? PercentComplete { get; set; }
        public int? Priority { get; set; }
        public DateTimeOffset? StartDateTime { get; set; }
        public DateTimeOffset? DueDateTime { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public DateTimeOffset? CompletedDateTime { get; set; }
        public IdentitySet CreatedBy { get; set; }
        public IdentitySet CompletedBy { get; set; }
        public PlannerPreviewType? PreviewType { get; set; }
        public int? ReferenceCount { get; set; }
        public int? ChecklistItemCount { get; set; }
        public int? ActiveChecklistItemCount { get; set; }
        public string ConversationThreadId { get; set; }
        public PlannerAppliedCategories AppliedCategories { get; set; }
        public PlannerAssignments Assignments { get; set; }
    }

    public class PlannerTaskDetails : Entity
    {
        public string Description { get; set; }
        public PlannerPreviewType? PreviewType { get; set; }
        public PlannerExternalReferences References { get; set; }
        public PlannerChecklistItems Checklist { get; set; }
    }

    public class PlannerAssignedToTaskBoardTaskFormat : Entity
    {
        public PlannerOrderHintsByAssignee OrderHintsByAssignee { get; set; }
    }

    public class PlannerAssignment
    {
        [JsonProperty("@odata.type")]
        public string ODataType { get; set; } = "#microsoft.graph.plannerAssignment";
        public IdentitySet AssignedBy { get; set; }
        public DateTimeOffset? AssignedDateTime { get; set; }
        public string OrderHint { get; set; }
    }

    public class PlannerChecklistItem
    {
        [JsonProperty("@odata.type")]
        public string ODataType { get; set; } = "#microsoft.graph.plannerChecklistItem";
        public string Title { get; set; }
        public bool? IsChecked { get; set; }
        public string OrderHint { get; set; }
    }

    public class PlannerExternalReference
    {
        [JsonProperty("@odata.type")]
        public string ODataType { get; set; } = "#microsoft.graph.plannerExternalReference";
        public string Alias { get; set; }
        public string Type { get; set; }
        public string PreviewPriority { get; set; }
    }

    /// <summary>
    /// An open type: its entries are the JSON object's properties, kept in AdditionalData. A null
    /// entry is written as null, which removes that key on the service.
    /// </summary>
    [JsonConverter(typeof(OpenTypeConverter))]
    public abstract class PlannerOpenType<T> : IEnumerable<KeyValuePair<string, T>> where T : class
    {
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();

        public int Count => AdditionalData.Count;

        public bool Remove(string key) => AdditionalData.Remove(EncodeKey(key));

        protected virtual string EncodeKey(string key) => key;

        protected virtual string DecodeKey(string key) => key;

        public T this[string key]
        {
            get { return AdditionalData.TryGetValue(EncodeKey(key), out object value) ? value as T : null; }
            set { AdditionalData[EncodeKey(key)] = value; }
        }

        public IEnumerator<KeyValuePair<string, T>> GetEnumerator()
        {
            return AdditionalData.Select(e => new KeyValuePair<string, T>(DecodeKey(e.Key), e.Value as T)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PlannerAssignments : PlannerOpenType<PlannerAssignment>
    {
        public void AddAssignee(string userId) => this[userId] = new PlannerAssignment { OrderHint = " !" };
    }

    public class PlannerChecklistItems : PlannerOpenType<PlannerChecklistItem>
    {
        public string AddChecklistItem(string title)
        {
            string id = Guid.NewGuid().ToString();
            this[id] = new PlannerChecklistItem { Title = title };
            return id;
        }
    }

    /// <summary>
    /// Reference keys are URLs; Graph wants '%', '.', ':', '@' and '#' percent-encoded in them.
    /// The indexer and the enumerator take and give plain URLs.
    /// </summary>
    public class PlannerExternalReferences : PlannerOpenType<PlannerExternalReference>
    {
        protected override string EncodeKey(string key) => key.Replace("%", "%25").Replace(".", "%2E").Replace(":", "%3A").Replace("@", "%40").Replace("#", "%23");

        protected override string DecodeKey(string key) => key.Replace("%2E", ".").Replace("%3A", ":").Replace("%40", "@").Replace("%23", "#").Replace("%25", "%");

        public PlannerExternalReference AddReference(string url, string alias)
        {
            var reference = new PlannerExternalReference { Alias = alias };
            this[url] = reference;
            return reference;
        }
    }

    [JsonConverter(typeof(OpenTypeConverter))]
    public class PlannerOrderHintsByAssignee : IEnumerable<KeyValuePair<string, string>>
    {
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();

        public string this[string userId]
        {
            get { return AdditionalData.TryGetValue(userId, out object value) ? value?.ToString() : null; }
            set { AdditionalData[userId] = value; }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => AdditionalData.Select(e => new KeyValuePair<string, string>(e.Key, e.Value?.ToString())).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Reads and writes the open types as plain JSON objects.</summary>
    public class OpenTypeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType.GetProperty("AdditionalData") != null;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var result = Activator.CreateInstance(objectType);
            var data = (IDictionary<string, object>)objectType.GetProperty("AdditionalData").GetValue(result);
            Type valueType = objectType.BaseType.IsGenericType ? objectType.BaseType.GetGenericArguments()[0] : typeof(string);
            foreach (var property in JObject.Load(reader).Properties())
            {
                data[property.Name] = property.Value.Type == JTokenType.Null ? null : property.Value.ToObject(valueType, serializer);
            }
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var data = (IDictionary<string, object>)value.GetType().GetProperty("AdditionalData").GetValue(value);
            writer.WriteStartObject();
            foreach (var entry in data)
            {
                writer.WritePropertyName(entry.Key);
                if (entry.Value == null)
                    writer.WriteNull();
                else
                    serializer.Serialize(writer, entry.Value);
            }
            writer.WriteEndObject();
        }
    }

    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum BodyType { Text, Html }

    public class ItemBody
    {
        public BodyType? ContentType { get; set; }
        public string Content { get; set; }
    }

    public class EmailAddress
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class Recipient
    {
        public EmailAddress EmailAddress { get; set; }
    }

    public class Post : Entity
    {
        public ItemBody Body { get; set; }
        public Recipient From { get; set; }
        public Recipient Sender { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public string ConversationThreadId { get; set; }
    }

    /// <summary>
    /// File and Folder are empty here, so only whether DriveItem.File or DriveItem.Folder is null
    /// tells anything. The SDK's File carries MimeType and Hashes, and its Folder a ChildCount.
    /// </summary>
    public class File
    {
    }

    public class Folder
    {
    }

    public class DriveItemVersion : Entity
    {
        public long? Size { get; set; }
    }

    /// <summary>
    /// A plain list of the versions read, with no way to ask for more. The SDK's collection page
    /// also carries a NextPageRequest for further pages.
    /// </summary>
    public class DriveItemVersionsCollectionPage : List<DriveItemVersion>
    {
        [JsonIgnore]
        public IList<DriveItemVersion> CurrentPage => this;
    }

    public class DriveItem : Entity
    {
        public string Name { get; set; }
        public string WebUrl { get; set; }
        public long? Size { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public File File { get; set; }
        public Folder Folder { get; set; }
        public DriveItemVersionsCollectionPage Versions { get; set; }
    }
}
