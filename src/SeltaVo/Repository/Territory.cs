/*
 * A territory value keyed by id. Equality and hashing use only the id, so two instances with
 * different names but the same id count as one in sets and dictionaries. An id containing ";;;"
 * marks a brick whose parent territory id comes before the separator.
 */
using System.Text.RegularExpressions;

namespace SeltaVo.Repository;

public class Territory
{
    private string id;
    private string name;

    public Territory(string id, string name)
    {
        this.id = id;
        this.name = name;
    }

    public int AccountCount { get; set; }

    public bool IsBrick => id.Contains(";;;");

    public override int GetHashCode()
    {
        return id.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        return (obj is Territory) && Id == ((Territory) obj).Id;
    }

    public string BrickParentTerritoryId
    {
        get
        {
            // For example, "T1;;;B7" splits into two parts and gives "T1". An id with no
            // separator, or with the separator twice, gives null.
            var idParts = Regex.Split(id, ";;;");
            if (idParts.Length == 2)
            {
                return idParts[0];
            }
            return null;
        }
    }

    private Dictionary<string, string> groups = new();

    /// <summary>
    /// Uses Dictionary.Add, so adding a group id that is already present throws an
    /// ArgumentException.
    /// </summary>
    public void addGroup(string id, string name)
    {
        groups.Add(id, name);
    }

    public Dictionary<string, string> Groups => groups;

    public string Id => id;

    public string Name => name;
}
