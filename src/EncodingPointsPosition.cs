/*
 * Exports power-line point positions from a tile hierarchy to a JSON file named after the tile.
 * EncodingToJSON finds the tile's Environment child and hands its LEPmid child to ParseMid or its
 * RazvilkaLEP child to ParseCross. ParseCross calls ParseMid once for its Up branch and once for
 * its Down branch. ParseMid turns the children of Forward and Backward into lists of world
 * positions. Tile must be assigned before EncodingToJSON runs, and every error message reads it.
 */
using System.IO;
using UnityEngine;

public class EncodingPointsPosition : Singleton<EncodingPointsPosition>
{
    private GameObject m_Tile;
    private string m_FileName;

    public GameObject Tile {
        get { return this.m_Tile; }
        set { this.m_Tile = value; }
    }

    /// <summary>
    /// Problems are logged rather than thrown; no file is written when Environment or both point
    /// containers are missing.
    /// </summary>
    public void EncodingToJSON()
    {
        this.m_FileName = this.Tile.name;
        var t_LevelOfRollback = new JSONObject();
        GameObject t_EnvirontmentContainer = null;
        var t_Parsed = false;
        // Only direct children are searched, and if several are named Environment the last one
        // wins.
        for (var t_i = 0; t_i < this.Tile.transform.childCount; t_i++) {
            var t_Child = Tile.transform.GetChild(t_i).gameObject;
            if (t_Child.name == "Environment")
                t_EnvirontmentContainer = t_Child;
        }

        if (t_EnvirontmentContainer == null) {
            Debug.Log("LEP Error: Can not find Environment in " + this.Tile.name);
            return;
        }

        for (var t_i = 0; t_i < t_EnvirontmentContainer.transform.childCount; t_i++) {
            var t_Child = t_EnvirontmentContainer.transform.GetChild(t_i).gameObject;
            // Other children are skipped; if both names occur, the later one in child order
            // decides what is written.
            switch (t_Child.name) {
                case "LEPmid":
                    t_LevelOfRollback = this.ParseMid(t_Child);
                    t_Parsed = true;
                    break;
                case "RazvilkaLEP":
                    t_LevelOfRollback = this.ParseCross(t_Child);
                    t_Parsed = true;
                    break;
            }
        }

        if (!t_Parsed)
            return;

        // Print(true) produces indented text, and an existing file for the same tile name is
        // replaced.
        File.WriteAllText("Assets/Resources/Data/LEPPointsPosition/" + this.m_FileName + ".json",
            t_LevelOfRollback.Print(true));

        Debug.Log("LEP Message: json was created " + this.Tile.name);
    }


    /// <summary>
    /// Gives one Position entry per child in hierarchy order: a Forward with children at (0,5,0)
    /// and (1,5,0) yields Forward: [{Position: (0,5,0)}, {Position: (1,5,0)}]. Returns null after
    /// logging when either container is missing. p_IsMid is false for the nested branches of a
    /// cross.
    /// </summary>
    private JSONObject ParseMid(GameObject p_Container, bool p_IsMid = true)
    {
        GameObject t_Forward = null;
        GameObject t_Backward = null;
        for (var t_i = 0; t_i < p_Container.transform.childCount; t_i++) {
            var t_Child = p_Container.transform.GetChild(t_i).gameObject;
            switch (t_Child.name) {
                case "Forward":
                    t_Forward = t_Child;
                    break;
                case "Backward":
                    t_Backward = t_Child;
                    break;
            }
        }

        if (t_Forward == null || t_Backward == null) {
            Debug.Log("LEP Error: Can not find Forward or Backward in " + this.Tile.name);
            return null;
        }

        if (t_Forward.transform.childCount != t_Backward.transform.childCount &&
            t_Forward.transform.childCount != 6) {
            Debug.Log("LEP Error: Invalid Forward or Invalid Backward in " + this.Tile.name);
            return null;
        }

        var t_ForwardConts = new GameObject[t_Forward.transform.childCount];
        var t_BackwardConts = new GameObject[t_Backward.transform.childCount];

        // One loop sized by the Forward count fills both arrays, so forward and backward points
        // share indices.
        for (var t_i = 0; t_i < t_ForwardConts.Length; t_i++) {
            t_ForwardConts[t_i] = t_Forward.transform.GetChild(t_i).gameObject;
            t_BackwardConts[t_i] = t_Backward.transform.GetChild(t_i).gameObject;
        }

        var t_Mid = new JSONObject();
        // Only the top-level object gets a Type tag; cross branches omit it because the enclosing
        // cross carries Type Cross.
        if (p_IsMid) {
            t_Mid.AddField("Type", "Mid");
        }

        // The field starts as JSON null and is filled by Add below; with no children, or if every
        // point fails, it stays null.
        t_Mid.AddField("Forward", JSONObject.nullJO);
        for (var t_i = 0; t_i < t_ForwardConts.Length; t_i++) {
            // Each point is guarded separately: a failing point is logged and skipped, so the list
            // can be shorter than the child count.
            try {
                var t_PointContainerJsonObject = new JSONObject();
                t_PointContainerJsonObject.AddField("Position",
                    JSONTemplates.FromVector3(t_ForwardConts[t_i].transform.position));
                t_Mid["Forward"].Add(t_PointContainerJsonObject);
            }
            catch {
                Debug.Log("LEP Error: Can not parse Forward in " + this.Tile.name);
            }
        }

        t_Mid.AddField("Backward", JSONObject.nullJO);
        for (var t_i = 0; t_i < t_BackwardConts.Length; t_i++) {
            try {
                var point_container = new JSONObject();
                point_container.AddField("Position",
                    JSONTemplates.FromVector3(t_BackwardConts[t_i].transform.position));
                t_Mid["Backward"].Add(point_container);
            }
            catch {
                Debug.Log("LEP Error: Can not parse Backward in " + this.Tile.name);
            }
        }

        return t_Mid;
    }

    /// <summary>
    /// Returns {Type: Cross, Up, Down}, where Up and Down are untagged ParseMid results, or null
    /// after logging when an expected child is missing.
    /// </summary>
    private JSONObject ParseCross(GameObject p_Container)
    {
        var t_LEPCross = false;
        GameObject t_CrossContainer = null;
        // Stops at the first child named LEPcross and ignores any later ones.
        for (var t_i = 0; t_i < p_Container.transform.childCount; t_i++) {
            var t_Child = p_Container.transform.GetChild(t_i).gameObject;
            if (t_Child.name == "LEPcross") {
                t_CrossContainer = t_Child;
                t_LEPCross = true;
                break;
            }
        }

        if (!t_LEPCross) {
            Debug.Log("LEP Error: Cannot find LEPcross in " + this.Tile.name);
            return null;
        }

        GameObject t_Up = null;
        GameObject t_Down = null;

        for (var t_i = 0; t_i < t_CrossContainer.transform.childCount; t_i++) {
            var t_Child = t_CrossContainer.transform.GetChild(t_i).gameObject;
            switch (t_Child.name) {
                case "Up":
                    t_Up = t_Child;
                    break;
                case "Down":
                    t_Down = t_Child;
                    break;
            }
        }

        if (t_Down == null || t_Up == null) {
            Debug.Log("LEP Error: Cannot find Up or Down in " + this.Tile.name);
            return null;
        }

        var t_Mid_Up = new JSONObject();
        var t_Mid_Down = new JSONObject();
        try {
            t_Mid_Up = this.ParseMid(t_Up, false);
            t_Mid_Down = this.ParseMid(t_Down, false);
        }
        catch {
            Debug.Log("LEP Error: Cannot parse Up or Down in " + this.Tile.name);
            return null;
        }

        var t_Cross = new JSONObject();
        t_Cross.AddField("Type", "Cross");
        t_Cross.AddField("Up", t_Mid_Up);
        t_Cross.AddField("Down", t_Mid_Down);

        return t_Cross;
    }
}
