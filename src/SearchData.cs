/// <summary>
/// Plain data holder grouping an integer id, title and preview strings, and a float cell size.
/// </summary>
public class SearchData
{
    public int id;

    public string title;

    public string preview;

    public float cellSize;

}
