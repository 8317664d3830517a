// Stand-in for the PlayFab backend (plain): the JSON object type the scripts read cloud-script
// answers through. The scripts call no serializer, so none is here.
using System.Collections.Generic;

namespace PlayFab.Json {
    public class JsonObject : Dictionary<string, object> {
    }
}
