// Stand-in for the JSONObject package's JSONTemplates: turns engine values into JSONObjects.
using UnityEngine;

public static class JSONTemplates
{
    // An object with the fields x, y and z.
    public static JSONObject FromVector3(Vector3 v)
    {
        var json = new JSONObject();
        json.AddField("x", v.x);
        json.AddField("y", v.y);
        json.AddField("z", v.z);
        return json;
    }
}
