// Stand-in for the JSONObject library that ConfigJSONReader uses; parsing is handed to Newtonsoft.Json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    private readonly JToken m_token;

    public JSONObject(string json)
    {
        m_token = JToken.Parse(json);
    }
    public override string ToString()
    {
        return m_token.ToString(Formatting.None);
    }
}
