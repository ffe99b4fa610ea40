/*
 * Persists rows of one type as a JSON array in a single file: every operation reads the whole
 * file, and Insert, Update and Delete rewrite all of it while holding a lock owned by the
 * repository instance. Ids are read and set through dynamic access, so T needs a public settable
 * int Id property.
 */
namespace StatiGen.Core.Repositories;
using Newtonsoft.Json;
using StatiGen.Core.Services;

public interface IRepository<T> where T : class
{
    IEnumerable<T> GetAll();
    T? GetById(int id);
    T Insert(T item);
    T? Update(int id, T item);
    void Delete(int id);
}

/// <summary>
/// Keeps its rows as a JSON array in one file under StorePath/data/.
/// </summary>
public abstract class JsonRepository<T> : IRepository<T> where T : class
{
    private readonly string _file;
    private readonly object _lock = new();

    protected JsonRepository(ISettingsService settingsService, string name)
    {
        _file = Path.Combine(settingsService.GetAppSettings().StorePath, "data", name + ".json");
    }

    public IEnumerable<T> GetAll()
    {
        lock (_lock) return Read();
    }

    public T? GetById(int id) => GetAll().FirstOrDefault(x => IdOf(x) == id);

    public T Insert(T item)
    {
        lock (_lock)
        {
            // The new id is the largest stored id plus one: stored ids 1, 2 and 5 give 6, and an
            // empty file gives 1.
            var rows = Read();
            ((dynamic)item).Id = rows.Select(IdOf).DefaultIfEmpty().Max() + 1;
            rows.Add(item);
            Write(rows);
            return item;
        }
    }

    public T? Update(int id, T item)
    {
        lock (_lock)
        {
            var rows = Read();
            var index = rows.FindIndex(x => IdOf(x) == id);
            // An unknown id returns null and leaves the file untouched; otherwise the item takes
            // the given id.
            if (index < 0) return null;
            ((dynamic)item).Id = id;
            rows[index] = item;
            Write(rows);
            return item;
        }
    }

    public void Delete(int id)
    {
        lock (_lock)
        {
            var rows = Read();
            // An unknown id removes nothing, but the file is still rewritten.
            rows.RemoveAll(x => IdOf(x) == id);
            Write(rows);
        }
    }

    private static int IdOf(T item) => ((dynamic)item).Id;

    /// <summary>
    /// A missing file, or one that deserializes to null, reads as no rows.
    /// </summary>
    private List<T> Read() => File.Exists(_file) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(_file)) ?? new() : new();

    private void Write(List<T> rows)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
        File.WriteAllText(_file, JsonConvert.SerializeObject(rows));
    }
}
