// Stand-in for the Microsoft Graph service (v1.0) as PlannerLib.Consent.GraphApi calls it: a
// loopback HTTP server keeping users, groups and their members, plans with their details,
// buckets, tasks with their details and board formats, group conversations and drive files (with
// their folders, shared by a link for anyone or by inviting people) in memory. Creating returns
// the new item with a new id and ETag, PATCH merges the change (a null removes the property or
// open-type key) and needs the current ETag in If-Match, lists return what is there. The caller is the account in the bearer token's upn claim (see the ADAL
// stand-in); an account not seen before joins the directory. Requests under /license/ stand in
// for the licence registration service and are always refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphStandIn
{
    public class GraphStandInServer : IDisposable
    {
        private class DriveFile
        {
            public JObject Item;
            public byte[] Content;
            public List<JObject> Versions = new List<JObject>();
        }

        private class Answer
        {
            public int Status = 200;
            public JToken Json;
            public byte[] Bytes;
        }

        private delegate Answer Route(Match path, JObject me, HttpListenerRequest request, string body);

        private readonly HttpListener listener = new HttpListener();
        private readonly object gate = new object();
        private readonly List<Tuple<string, Regex, Route>> routes = new List<Tuple<string, Regex, Route>>();
        private int counter;
        /// <summary>The body of the request being answered (requests are answered one at a time).</summary>
        private byte[] rawBody;

        private readonly Dictionary<string, JObject> users = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> groups = new Dictionary<string, JObject>();
        private readonly Dictionary<string, List<string>> members = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, JObject> plans = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> buckets = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> tasks = new Dictionary<string, JObject>();
        /// <summary>Plan details, task details and task board formats, keyed "{id}/{name}".</summary>
        private readonly Dictionary<string, JObject> parts = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> threads = new Dictionary<string, JObject>();
        private readonly Dictionary<string, List<JObject>> posts = new Dictionary<string, List<JObject>>();
        /// <summary>Files by drive ("groups/{id}" or "users/{id}"), then by name.</summary>
        private readonly Dictionary<string, Dictionary<string, DriveFile>> drives = new Dictionary<string, Dictionary<string, DriveFile>>();
        /// <summary>The ids given to folders as they are read, to "{drive}/{path}".</summary>
        private readonly Dictionary<string, string> folders = new Dictionary<string, string>();

        public string Address { get; }

        /// <summary>Graph's address on this server, to set as GraphApi's "GraphBaseAddress".</summary>
        public string GraphAddress => Address + "v1.0/";

        public static void Main(string[] args)
        {
            using (var server = new GraphStandInServer(args.Length > 0 ? args[0] : "http://127.0.0.1:18740/"))
            {
                if (args.Length > 1)
                {
                    foreach (JObject user in JArray.Parse(System.IO.File.ReadAllText(args[1])))
                        server.AddUser((string)user["userPrincipalName"], (string)user["displayName"]);
                }
                Console.WriteLine("Graph stand-in at " + server.GraphAddress + " - press Enter to stop.");
                Console.ReadLine();
            }
        }

        public GraphStandInServer(string address)
        {
            Address = address.TrimEnd('/') + "/";
            AddRoutes();
            listener.Prefixes.Add(Address);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>Adds an account to the directory.</summary>
        public JObject AddUser(string userPrincipalName, string displayName)
        {
            lock (gate)
            {
                var user = new JObject
                {
                    ["id"] = NewId(),
                    ["displayName"] = displayName,
                    ["userPrincipalName"] = userPrincipalName,
                    ["mail"] = userPrincipalName,
                    ["mailNickname"] = userPrincipalName.Split('@')[0]
                };
                users[(string)user["id"]] = user;
                return user;
            }
        }

        #region HTTP

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            Answer answer;
            try
            {
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                lock (gate)
                {
                    rawBody = body.ToArray();
                    answer = Dispatch(context.Request, Encoding.UTF8.GetString(rawBody));
                }
            }
            catch (Exception ex)
            {
                answer = Error(ex is KeyNotFoundException ? 404 : 400, ex.Message);
            }
            try
            {
                context.Response.StatusCode = answer.Status;
                byte[] bytes = answer.Bytes ?? (answer.Json == null ? new byte[0] : Encoding.UTF8.GetBytes(answer.Json.ToString(Formatting.None)));
                context.Response.ContentType = answer.Bytes != null ? "application/octet-stream" : "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The listener already answered (a malformed request) or the client went away.
            }
        }

        private Answer Dispatch(HttpListenerRequest request, string body)
        {
            string path = request.RawUrl.Split('?')[0].TrimStart('/');
            if (path.StartsWith("license/"))
                return Error(403, "The licence registration is refused.");
            if (!path.StartsWith("v1.0/"))
                return Error(404, "Unknown path " + path);
            path = path.Substring(5);
            JObject me = Caller(request.Headers["Authorization"]);
            if (me == null)
                return Error(401, "Access token is empty or not valid.");
            foreach (var route in routes.Where(r => r.Item1 == request.HttpMethod))
            {
                Match match = route.Item2.Match(path);
                if (match.Success)
                    return route.Item3(match, me, request, body);
            }
            return Error(404, "Unknown path " + request.HttpMethod + " " + path);
        }

        /// <summary>The account in the token's upn claim; a new one joins the directory.</summary>
        private JObject Caller(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer "))
                return null;
            // The token's signature, audience and expiry are not checked here: any bearer token
            // whose second dot-separated part decodes to JSON with a upn claim is accepted, and an
            // unknown upn becomes a new user. Microsoft Graph answers 401 to a token it cannot
            // validate.
            try
            {
                string payload = authorization.Substring(7).Split('.')[1].Replace('-', '+').Replace('_', '/');
                var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))));
                string upn = (string)claims["upn"];
                return users.Values.FirstOrDefault(u => string.Equals((string)u["userPrincipalName"], upn, StringComparison.OrdinalIgnoreCase))
                    ?? AddUser(upn, (string)claims["name"] ?? upn);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Answer Error(int status, string message)
        {
            return new Answer { Status = status, Json = new JObject { ["error"] = new JObject { ["code"] = status.ToString(), ["message"] = message } } };
        }

        private static Answer Ok(JToken json, int status = 200)
        {
            return new Answer { Status = status, Json = json?.DeepClone() };
        }

        private static Answer NoContent(int status = 204)
        {
            return new Answer { Status = status };
        }

        private static Answer List(IEnumerable<JObject> items)
        {
            // Every item comes back in one response, with no @odata.nextLink, and $top and $select
            // are not applied. Graph splits large collections into pages and honours those
            // options.
            return Ok(new JObject { ["value"] = new JArray(items) });
        }

        private void On(string method, string pattern, Route route)
        {
            routes.Add(Tuple.Create(method, new Regex("^" + pattern + "$"), route));
        }

        #endregion

        #region Store

        private string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 28);
        }

        private JObject Stamp(JObject item)
        {
            item["@odata.etag"] = "W/\"" + (++counter) + "\"";
            return item;
        }

        private static JObject Find(Dictionary<string, JObject> store, string id, string kind)
        {
            if (store.TryGetValue(id, out JObject item))
                return item;
            throw new KeyNotFoundException(kind + " " + id);
        }

        private static JObject Who(JObject user)
        {
            return new JObject { ["user"] = new JObject { ["id"] = user["id"], ["displayName"] = user["displayName"] } };
        }

        private static string Now => DateTime.UtcNow.ToString("o");

        /// <summary>Merges a change: a null removes the property or key, objects merge key by key.</summary>
        private static void Merge(JObject target, JObject change)
        {
            foreach (JProperty property in change.Properties())
            {
                if (property.Value.Type == JTokenType.Null)
                    target.Remove(property.Name);
                else if (property.Value is JObject inner && target[property.Name] is JObject existing)
                    Merge(existing, inner);
                else
                    target[property.Name] = property.Value.DeepClone();
            }
        }

        /// <summary>PATCH of a planner object: the If-Match ETag must be the current one.</summary>
        private Answer Patch(JObject item, HttpListenerRequest request, string body, Action<JObject> afterChange = null)
        {
            string etag = request.Headers["If-Match"];
            if (etag == null)
                return Error(400, "The If-Match header is missing.");
            if (etag != "*" && etag != (string)item["@odata.etag"])
                return Error(412, "The item was changed since it was read (ETag mismatch).");
            Merge(item, JObject.Parse(body));
            afterChange?.Invoke(item);
            Stamp(item);
            return (request.Headers["Prefer"] ?? "").Contains("return=representation") ? Ok(item) : NoContent();
        }

        private static IEnumerable<JObject> Filter(IEnumerable<JObject> items, HttpListenerRequest request)
        {
            string filter = request.QueryString["$filter"];
            if (string.IsNullOrEmpty(filter))
                return items;
            // Only startswith(property,'text') clauses are read, and an item is kept when any one
            // of them matches. So "and" acts as "or", operators such as eq are ignored, and a
            // filter with no startswith clause returns an empty list. Graph evaluates the whole
            // expression and answers 400 to one it does not support.
            var clauses = Regex.Matches(filter, @"startswith\((\w+),'((?:[^']|'')*)'\)").Cast<Match>().ToList();
            return items.Where(item => clauses.Any(c => ((string)item[c.Groups[1].Value] ?? "").StartsWith(c.Groups[2].Value.Replace("''", "'"), StringComparison.OrdinalIgnoreCase)));
        }

        private List<string> MembersOf(string groupId)
        {
            Find(groups, groupId, "Group");
            if (!members.TryGetValue(groupId, out List<string> list))
                members[groupId] = list = new List<string>();
            return list;
        }

        private static JObject Typed(JObject item, string type)
        {
            var copy = (JObject)item.DeepClone();
            copy["@odata.type"] = "#microsoft.graph." + type;
            return copy;
        }

        #endregion

        private void AddRoutes()
        {
            const string id = "([^/]+)";

            // Directory
            On("GET", "me", (p, me, r, b) => Ok(me));
            On("GET", "users", (p, me, r, b) => List(Filter(users.Values, r)));
            On("GET", "users/" + id, (p, me, r, b) => Ok(Find(users, p.Groups[1].Value, "User")));
            On("GET", "me/memberOf", (p, me, r, b) => List(groups.Values.Where(g => MembersOf((string)g["id"]).Contains((string)me["id"])).Select(g => Typed(g, "group"))));
            On("GET", "groups", (p, me, r, b) => List(Filter(groups.Values, r)));
            On("POST", "groups", (p, me, r, b) =>
            {
                JObject group = JObject.Parse(b);
                if (string.IsNullOrEmpty((string)group["displayName"]) || string.IsNullOrEmpty((string)group["mailNickname"]))
                    return Error(400, "A group needs a displayName and a mailNickname.");
                group["id"] = NewId();
                group["mail"] = group["mailNickname"] + "@" + ((string)me["userPrincipalName"]).Split('@')[1];
                groups[(string)group["id"]] = group;
                return Ok(group, 201);
            });
            On("GET", "groups/" + id, (p, me, r, b) => Ok(Find(groups, p.Groups[1].Value, "Group")));
            On("PATCH", "groups/" + id, (p, me, r, b) =>
            {
                Merge(Find(groups, p.Groups[1].Value, "Group"), JObject.Parse(b));
                return NoContent();
            });
            On("GET", "groups/" + id + "/members", (p, me, r, b) => List(MembersOf(p.Groups[1].Value).Select(u => Typed(users[u], "user"))));
            On("POST", "groups/" + id + @"/members/\$ref", (p, me, r, b) =>
            {
                string userId = ((string)JObject.Parse(b)["@odata.id"]).Split('/').Last();
                List<string> list = MembersOf(p.Groups[1].Value);
                if (list.Contains(userId))
                    return Error(400, "One or more added object references already exist.");
                Find(users, userId, "User");
                list.Add(userId);
                return NoContent();
            });
            On("DELETE", "groups/" + id + "/members/" + id + @"/\$ref", (p, me, r, b) =>
                MembersOf(p.Groups[1].Value).Remove(p.Groups[2].Value) ? NoContent() : Error(404, "Member " + p.Groups[2].Value));

            // Plans and buckets
            On("GET", "me/planner/plans", (p, me, r, b) => List(plans.Values.Where(pl => MembersOf((string)pl["owner"]).Contains((string)me["id"]))));
            On("GET", "groups/" + id + "/planner/plans", (p, me, r, b) => List(plans.Values.Where(pl => (string)pl["owner"] == Find(groups, p.Groups[1].Value, "Group")["id"].ToString())));
            On("POST", "planner/plans", (p, me, r, b) =>
            {
                JObject plan = JObject.Parse(b);
                Find(groups, (string)plan["owner"] ?? "", "Group");
                plan["id"] = NewId();
                plan["createdBy"] = Who(me);
                plan["createdDateTime"] = Now;
                plans[(string)plan["id"]] = Stamp(plan);
                parts[plan["id"] + "/details"] = Stamp(new JObject { ["id"] = plan["id"], ["categoryDescriptions"] = new JObject(), ["sharedWith"] = new JObject() });
                return Ok(plan, 201);
            });
            On("GET", "planner/plans/" + id, (p, me, r, b) => Ok(Find(plans, p.Groups[1].Value, "Plan")));
            On("PATCH", "planner/plans/" + id, (p, me, r, b) => Patch(Find(plans, p.Groups[1].Value, "Plan"), r, b));
            On("GET", "planner/plans/" + id + "/details", (p, me, r, b) => Ok(Find(parts, p.Groups[1].Value + "/details", "Plan details")));
            On("PATCH", "planner/plans/" + id + "/details", (p, me, r, b) => Patch(Find(parts, p.Groups[1].Value + "/details", "Plan details"), r, b));
            On("GET", "planner/plans/" + id + "/buckets", (p, me, r, b) => List(buckets.Values.Where(k => (string)k["planId"] == (string)Find(plans, p.Groups[1].Value, "Plan")["id"])));
            On("GET", "planner/plans/" + id + "/tasks", (p, me, r, b) => List(tasks.Values.Where(t => (string)t["planId"] == (string)Find(plans, p.Groups[1].Value, "Plan")["id"])));
            On("POST", "planner/buckets", (p, me, r, b) =>
            {
                JObject bucket = JObject.Parse(b);
                Find(plans, (string)bucket["planId"] ?? "", "Plan");
                bucket["id"] = NewId();
                bucket["orderHint"] = "8585" + counter + " !";
                buckets[(string)bucket["id"]] = Stamp(bucket);
                return Ok(bucket, 201);
            });

            // Tasks
            On("POST", "planner/tasks", (p, me, r, b) =>
            {
                JObject task = JObject.Parse(b);
                string planId = (string)Find(plans, (string)task["planId"] ?? "", "Plan")["id"];
                if (string.IsNullOrEmpty((string)task["title"]))
                    return Error(400, "A task needs a title.");
                if (task["bucketId"] != null && (string)Find(buckets, (string)task["bucketId"], "Bucket")["planId"] != planId)
                    return Error(400, "The bucket is not in the plan.");
                task["id"] = NewId();
                task["createdBy"] = Who(me);
                task["createdDateTime"] = Now;
                task["percentComplete"] = task["percentComplete"] ?? 0;
                task["priority"] = task["priority"] ?? 5;
                task["previewType"] = task["previewType"] ?? "automatic";
                task["orderHint"] = "8585" + counter + " !";
                tasks[(string)task["id"]] = task;
                TaskChanged(task, me);
                Stamp(task);
                parts[task["id"] + "/details"] = Stamp(new JObject { ["id"] = task["id"], ["description"] = "", ["previewType"] = "automatic", ["checklist"] = new JObject(), ["references"] = new JObject() });
                parts[task["id"] + "/assignedToTaskBoardFormat"] = Stamp(new JObject { ["id"] = task["id"], ["unassignedOrderHint"] = " !", ["orderHintsByAssignee"] = new JObject() });
                return Ok(task, 201);
            });
            On("GET", "planner/tasks/" + id, (p, me, r, b) => Ok(Find(tasks, p.Groups[1].Value, "Task")));
            On("PATCH", "planner/tasks/" + id, (p, me, r, b) => Patch(Find(tasks, p.Groups[1].Value, "Task"), r, b, task => TaskChanged(task, me)));
            On("DELETE", "planner/tasks/" + id, (p, me, r, b) =>
            {
                JObject task = Find(tasks, p.Groups[1].Value, "Task");
                if (r.Headers["If-Match"] != (string)task["@odata.etag"] && r.Headers["If-Match"] != "*")
                    return Error(412, "The item was changed since it was read (ETag mismatch).");
                tasks.Remove(p.Groups[1].Value);
                parts.Remove(p.Groups[1].Value + "/details");
                parts.Remove(p.Groups[1].Value + "/assignedToTaskBoardFormat");
                return NoContent();
            });
            On("GET", "planner/tasks/" + id + "/(details|assignedToTaskBoardFormat)", (p, me, r, b) => Ok(Find(parts, p.Groups[1].Value + "/" + p.Groups[2].Value, "Task " + p.Groups[2].Value)));
            On("PATCH", "planner/tasks/" + id + "/(details|assignedToTaskBoardFormat)", (p, me, r, b) =>
                Patch(Find(parts, p.Groups[1].Value + "/" + p.Groups[2].Value, "Task " + p.Groups[2].Value), r, b, part => DetailsChanged(part, me)));

            // Conversations
            On("POST", "groups/" + id + "/threads", (p, me, r, b) =>
            {
                JObject request = JObject.Parse(b);
                Find(groups, p.Groups[1].Value, "Group");
                var thread = new JObject { ["id"] = NewId(), ["topic"] = request["topic"], ["groupId"] = p.Groups[1].Value };
                threads[(string)thread["id"]] = thread;
                posts[(string)thread["id"]] = new List<JObject>();
                foreach (JObject post in request["posts"] ?? new JArray())
                    AddPost((string)thread["id"], post, me);
                return Ok(thread, 201);
            });
            On("GET", "groups/" + id + "/threads/" + id + "/posts", (p, me, r, b) => List(Thread(p)));
            On("POST", "groups/" + id + "/threads/" + id + "/reply", (p, me, r, b) =>
            {
                Thread(p);
                AddPost(p.Groups[2].Value, (JObject)JObject.Parse(b)["post"], me);
                return NoContent(202);
            });

            // Drive files
            const string drive = "(groups/[^/]+|me)/drive";
            On("GET", "me/drive", (p, me, r, b) => Ok(new JObject { ["id"] = me["id"], ["driveType"] = "business", ["webUrl"] = Address + "files/users/" + me["id"] }));
            On("GET", drive + "/root/children", (p, me, r, b) => Children(p, me, string.Empty));
            On("GET", drive + "/items/" + id + "/children", (p, me, r, b) =>
            {
                string key = DriveKey(p, me) + "/";
                return folders.TryGetValue(p.Groups[2].Value, out string folder) && folder.StartsWith(key)
                    ? Children(p, me, folder.Substring(key.Length)) : throw new KeyNotFoundException("Item " + p.Groups[2].Value);
            });
            On("GET", drive + "/root:/([^:]+)", (p, me, r, b) =>
            {
                // A folder is there while a file is in it.
                string folder = Uri.UnescapeDataString(p.Groups[2].Value).Trim('/');
                // Folders exist only through the paths of files, so an empty folder can neither be
                // kept nor read here. In OneDrive a folder is an item of its own and stays when it
                // is empty.
                if (Drive(p, me).Keys.Any(n => n.StartsWith(folder + "/")))
                    return Ok(Folder(p, me, folder));
                DriveFile file = File(p, me);
                JObject item = (JObject)file.Item.DeepClone();
                if ((r.QueryString["$expand"] ?? "").Contains("versions"))
                    item["versions"] = new JArray(file.Versions);
                return Ok(item);
            });
            On("GET", drive + "/root:/([^:]+):/content", (p, me, r, b) => new Answer { Bytes = File(p, me).Content });
            On("PUT", drive + "/root:/([^:]+):/content", (p, me, r, b) =>
            {
                string name = Uri.UnescapeDataString(p.Groups[2].Value);
                var files = Drive(p, me);
                if (!files.TryGetValue(name, out DriveFile file))
                    files[name] = file = new DriveFile { Item = new JObject { ["id"] = NewId(), ["name"] = name.Split('/').Last(), ["webUrl"] = Address + "files/" + DriveKey(p, me) + "/" + Uri.EscapeDataString(name), ["file"] = new JObject(), ["createdDateTime"] = Now } };
                file.Content = rawBody;
                file.Item["size"] = file.Content.Length;
                file.Item["lastModifiedDateTime"] = Now;
                file.Versions.Insert(0, new JObject { ["id"] = (file.Versions.Count + 1) + ".0", ["size"] = file.Content.Length, ["lastModifiedDateTime"] = Now });
                return Ok(file.Item, file.Versions.Count == 1 ? 201 : 200);
            });
            // Sharing: a view link for anyone, or an invitation of people (mail addresses) to read.
            On("POST", drive + "/root:/([^:]+):/createLink", (p, me, r, b) =>
            {
                DriveFile file = File(p, me);
                // Each call makes a new link, even when the file already has one of that type and
                // scope, and the role is "read" whatever the type. OneDrive returns the existing
                // link of the same kind and gives an edit link the write role. Like the files' and
                // folders' webUrl, this link answers 404 here, because Dispatch serves only paths
                // under v1.0/ and license/.
                var link = new JObject { ["type"] = JObject.Parse(b)["type"], ["scope"] = JObject.Parse(b)["scope"], ["webUrl"] = Address + "s/" + NewId() };
                file.Item["shared"] = new JObject { ["scope"] = link["scope"] };
                return Ok(new JObject { ["id"] = NewId(), ["roles"] = new JArray("read"), ["link"] = link }, 201);
            });
            On("POST", drive + "/root:/([^:]+):/invite", (p, me, r, b) =>
            {
                DriveFile file = File(p, me);
                // Only recipients and roles are read from the body, and no invitation mail is
                // sent. OneDrive mails the recipients when sendInvitation is true.
                var granted = new JArray(JObject.Parse(b)["recipients"].Select(x => new JObject { ["id"] = NewId(), ["roles"] = JObject.Parse(b)["roles"], ["grantedTo"] = new JObject { ["user"] = new JObject { ["email"] = x["email"] } } }));
                file.Item["shared"] = new JObject { ["scope"] = "users", ["grantedTo"] = new JArray(granted.Select(g => g["grantedTo"]["user"]["email"])) };
                return Ok(new JObject { ["value"] = granted });
            });
            On("DELETE", drive + "/root:/([^:]+):/versions/" + id, (p, me, r, b) =>
                File(p, me).Versions.RemoveAll(v => (string)v["id"] == p.Groups[3].Value) > 0 ? NoContent() : Error(404, "Version " + p.Groups[3].Value));
        }

        /// <summary>What the service keeps up to date on a task: completion, who assigned whom.</summary>
        private static void TaskChanged(JObject task, JObject me)
        {
            if ((int?)task["percentComplete"] == 100 && task["completedDateTime"] == null)
            {
                task["completedDateTime"] = Now;
                task["completedBy"] = Who(me);
            }
            else if ((int?)task["percentComplete"] != 100)
            {
                task.Remove("completedDateTime");
                task.Remove("completedBy");
            }
            foreach (JProperty assignment in (task["assignments"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                if (assignment.Value["assignedBy"] == null)
                {
                    assignment.Value["assignedBy"] = Who(me);
                    assignment.Value["assignedDateTime"] = Now;
                }
            }
        }

        /// <summary>What the service keeps up to date after a change of task details: the counts on the task (its ETag stays), who changed an item.</summary>
        private void DetailsChanged(JObject details, JObject me)
        {
            if (!tasks.TryGetValue((string)details["id"], out JObject task) || details["checklist"] == null)
                return;
            foreach (JProperty entry in ((JObject)details["checklist"]).Properties().Concat(((JObject)details["references"]).Properties()))
            {
                entry.Value["lastModifiedBy"] = Who(me);
                entry.Value["lastModifiedDateTime"] = Now;
                if (entry.Value["orderHint"] == null && entry.Value["alias"] == null)
                    entry.Value["orderHint"] = "8585" + counter + " !";
            }
            var checklist = ((JObject)details["checklist"]).Properties().ToList();
            task["checklistItemCount"] = checklist.Count;
            task["activeChecklistItemCount"] = checklist.Count(c => !((bool?)c.Value["isChecked"] ?? false));
            task["referenceCount"] = ((JObject)details["references"]).Count;
            task["hasDescription"] = !string.IsNullOrEmpty((string)details["description"]);
            task["previewType"] = details["previewType"];
        }

        private List<JObject> Thread(Match path)
        {
            JObject thread = Find(threads, path.Groups[2].Value, "Thread");
            if ((string)thread["groupId"] != path.Groups[1].Value)
                throw new KeyNotFoundException("Thread " + path.Groups[2].Value);
            return posts[path.Groups[2].Value];
        }

        private void AddPost(string threadId, JObject post, JObject me)
        {
            var from = new JObject { ["emailAddress"] = new JObject { ["name"] = me["displayName"], ["address"] = me["mail"] } };
            posts[threadId].Add(new JObject { ["id"] = NewId(), ["body"] = post["body"], ["from"] = from, ["sender"] = from.DeepClone(), ["createdDateTime"] = Now, ["conversationThreadId"] = threadId });
        }

        private string DriveKey(Match path, JObject me)
        {
            return path.Groups[1].Value == "me" ? "users/" + me["id"] : path.Groups[1].Value;
        }

        private Dictionary<string, DriveFile> Drive(Match path, JObject me)
        {
            string key = DriveKey(path, me);
            if (key.StartsWith("groups/"))
                Find(groups, key.Substring(7), "Group");
            if (!drives.TryGetValue(key, out var files))
                drives[key] = files = new Dictionary<string, DriveFile>();
            return files;
        }

        /// <summary>What is in a folder ("" the root): its files, and a folder item for each folder in it.</summary>
        private Answer Children(Match path, JObject me, string folder)
        {
            string prefix = folder.Length == 0 ? string.Empty : folder + "/";
            var files = Drive(path, me);
            var names = files.Keys.Where(n => n.StartsWith(prefix)).Select(n => n.Substring(prefix.Length)).ToList();
            return List(names.Where(n => !n.Contains("/")).Select(n => files[prefix + n].Item)
                .Concat(names.Where(n => n.Contains("/")).Select(n => n.Split('/')[0]).Distinct().Select(n => Folder(path, me, prefix + n))));
        }

        /// <summary>A folder's item, with the id it keeps.</summary>
        private JObject Folder(Match path, JObject me, string folder)
        {
            string key = DriveKey(path, me) + "/" + folder;
            string folderId = folders.FirstOrDefault(f => f.Value == key).Key;
            if (folderId == null)
                folders[folderId = NewId()] = key;
            return new JObject { ["id"] = folderId, ["name"] = folder.Split('/').Last(), ["folder"] = new JObject(), ["webUrl"] = Address + "files/" + DriveKey(path, me) + "/" + Uri.EscapeDataString(folder) };
        }

        private DriveFile File(Match path, JObject me)
        {
            string name = Uri.UnescapeDataString(path.Groups[2].Value);
            return Drive(path, me).TryGetValue(name, out DriveFile file) ? file : throw new KeyNotFoundException("Item " + name);
        }
    }
}
