// Stand-in for the game server's training routes: /v1/training/course_list.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class TrainingRoutes : Routes {
    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/training/course_list"] = CourseList;
    }

    static JsonObject CourseList(Request req) {
      req.Auth();
      var courses = req.Store.Seed["training_courses"].AsArray().Select(c => {
        var o = c.DeepClone().AsObject();
        o["campaigns"] = new JsonArray();
        return (JsonNode)o;
      }).ToArray();
      return new JsonObject { ["training_courses"] = new JsonArray(courses), ["campaigns"] = new JsonArray() };
    }
  }
}
