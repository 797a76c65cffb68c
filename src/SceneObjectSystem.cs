/*
 * A singleton holding a dictionary of JSONObject values keyed by string, which only the class
 * itself can assign.
 */
using System.Collections.Generic;

public class SceneObjectSystem : Singleton<SceneObjectSystem>
{
    public Dictionary<string,JSONObject> data { get; private set; }
}
