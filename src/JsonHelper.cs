using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class JsonHelper : MonoBehaviour
{
    //json compatible helper functions;
    //the built-in serializer chokes on basic arrays and dictionaries,
    //so that is replaced with string building. and metric tons of string splitting on the other end

    public static string JsonSerialize(string thingToSerialize, string valueToSerialize, string type)
    {
        return JsonSerialize(thingToSerialize, valueToSerialize, type, ",");
    }

    /// <summary>
    /// Builds one "name":value pair plus the delimiter, with type matched case-insensitively.
    /// Example: ("count", "3", "int") gives "count":3,
    /// </summary>
    public static string JsonSerialize(string thingToSerialize, string valueToSerialize, string type, string delimiter)
    {
        type = type.ToLower();
        if (type == "string")
        {
            return "\"" + thingToSerialize + "\":" + "\"" + valueToSerialize + "\"" + delimiter;
        }
        else if (type == "boolean")
        {
            // Only "true" or "True" write true; any other value, including "TRUE", writes false.
            if (valueToSerialize == "true" || valueToSerialize == "True")
            {
                return "\"" + thingToSerialize + "\":" +  "true" + delimiter;
            }
            else
            {
                return "\"" + thingToSerialize + "\":" +  "false" + delimiter;
            }
        }
        else
        {
            // Any other type writes the value unquoted, so it must already be valid JSON text such
            // as a number.
            return "\"" + thingToSerialize + "\":" + valueToSerialize + "" + delimiter;
        }
    }

    //takes an array of bricks and converts the data into json format
    //any leftover stray bricks are hidden and not saved
    public static string SerializeBricks(Brick[] bricksToSerialize)
    {
		string returnValue = "";
		
        // Inactive bricks are skipped, and entries are joined by '~' with no leading or trailing
        // separator, so an array with no active bricks gives "".
        for (int i = 0; i < bricksToSerialize.Length; i++)
		{
            if (bricksToSerialize[i].gameObject.activeSelf)
            {
                if (returnValue != "")
                {
                    returnValue += "~";
                }
                returnValue += bricksToSerialize[i].DataForEditorSave(true);
            }
        }
		return returnValue;
    }

    //data comes in as a string and is used to replace the data in the pool individually
    public static void DeserializeBricks(string incomingJson)
    {
        // Each '~' entry is applied to the pool slot with the same index, and entries beyond the
        // pool size are dropped.
        string[] splitJson = incomingJson.Split('~');
        Main.brickMax = 0;

        for (int i = 0; i < splitJson.Length; i++)
        {
            Main.brickMax = i;
            if (i > Brick.pool.Length - 1)
            {
                break;
            }
            else
            {
                Brick.pool[i].SetFromJson(splitJson[i]);
                // A brick outside ±5.1 on either axis stays hidden and is counted in neither
                // activeCount nor activeKeys.
                if (Brick.pool[i].x > 5.1f || Brick.pool[i].x < -5.1f || Brick.pool[i].y > 5.1f || Brick.pool[i].y < -5.1f)
                {
                    // skip over offscreen bricks that might end up in incoming levels
                    Brick.pool[i].gameObject.SetActive(false);
                }
                else
                {
                    Brick.pool[i].gameObject.SetActive(true);
                    if (Brick.pool[i].mustClear)
                    {
                        Brick.activeCount++;
                    }
                    // A keyIndex of -1 means no key; any other value must be a valid index into
                    // activeKeys.
                    if (Brick.pool[i].keyIndex > -1)
                    {
                        Brick.activeKeys[Brick.pool[i].keyIndex]++;
                    }
                }
            }
        }
    }

}
