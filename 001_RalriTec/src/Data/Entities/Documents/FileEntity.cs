/*
 * Holds a file path and type string; Delete removes the file at Path from disk.
 */
namespace RalriTec.Data.Entities.Documents;

public class FileEntity
{
    public FileEntity(string path, string type)
    {
        Path = path;
        Type = type;
    }

    public string Path { get; }

    public string Type { get; }

    public void Delete()
    {
        File.Delete(Path);
    }
}
