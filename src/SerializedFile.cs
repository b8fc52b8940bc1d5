/*
 * Reads and writes one ISerializable object of type T as a UTF-8 JSON text file in Unity's
 * persistent data folder. Data holds the loaded object, and Save writes only when it is set.
 * Save's flag decides whether the JSON is written as is or passed through the string encoder
 * first. Loading tries plain JSON first and reverses the encoding only if parsing throws.
 */
using System;
using System.IO;
using System.Text;
using FullSerializer;
using WebAPI;
using UnityEngine;

public class SerializedFile<T> where T : class, ISerializable, new()
{
    private int kBufferSize;

    private string _filename;
    private string _fileData;

    public static string osxPath;

    System.Action<bool> callback;

    /// <summary>
    /// Chooses a fixed file name for scores, settings, or anything else; a Filename that has been
    /// set overrides it.
    /// </summary>
    string defaultFilename
    {
        get
        {
            if (typeof(T) == typeof(Scoreboard))
            {
                return "DOE_Scores001";
            }
            else if (typeof(T) == typeof(AppSettings))
            {
                return "DOE_Settings001";
            }
            
            return "DOE_SaveData005";
        }
    }

    public string Filename
    {
        get { return string.IsNullOrEmpty(_filename) ? defaultFilename : _filename; }
        set { _filename = value; }
    }

    public string FileData
    {
        get { return _fileData; }
        set { _fileData = value; }
    }
    
    public string FilePath
    {
        get
        {
            var path = Application.persistentDataPath;
            return string.Format("{0}/{1}.dat", path, Filename);
        }
    }

    public bool IsLoaded
    {
        get { return Data != null; }
    }

    public bool CanLoad
    {
        get { return File.Exists(FilePath); }
    }
    
    /// <summary>
    /// Falls back to a fresh T when no file exists, so IsLoaded is true afterwards unless parsing
    /// fails with an exception.
    /// </summary>
    public void Load()
    {
        if (CanLoad)
        {
            Data = deserializeFile();
        }
        else
        {
            Data = new T();
        }
    }

    public void LoadAsync(System.Action<bool> cb)
    {
        callback = cb;
        deserializeFileAsync();
    }

    public void New()
    {
        Data = new T();
    }

    public void Save(bool obfuscate = true)
    {
        if (Data != null)
        {
            serializeFile(obfuscate);
        }
    }

    /// <summary>
    /// Replaces Data and saves it immediately using the default encoded form.
    /// </summary>
    public void MakeCopy(T data)
    {
        Data = data;
        Save();
    }

    public void Delete()
    {
        if (CanLoad)
        {
            File.Delete(FilePath);
        }
    }

    public T Data { get; private set; }

    private void serializeFile(bool obfuscate = true)
    {
        var serializedData = JSON.Serialize(typeof(T), Data);
        var obfuscatedData = obfuscate ? StringObfuscation.Obfuscate(serializedData) : serializedData;
        File.WriteAllText(FilePath, obfuscatedData, Encoding.UTF8);
    }

    /// <summary>
    /// Runs synchronously. If no file exists, Data is left as it was. The callback is invoked once,
    /// reports whether Data is set, and is then cleared.
    /// </summary>
    private void deserializeFileAsync()
    {
        if (CanLoad)
            Load();

        if (callback != null)
        {
            callback(Data != null);
            callback = null;
        }
    }

     /// <summary>
     /// The raw text is kept in FileData. If both the plain parse and the decoded parse fail, the
     /// second exception reaches the caller.
     /// </summary>
     private T deserializeFile()
    {
        FileData = File.ReadAllText(FilePath);
        try
        {
            return (T)JSON.Deserialize(typeof(T), FileData);
        }
        catch
        {
            return (T)JSON.Deserialize(typeof(T), StringObfuscation.Deobfuscate(FileData));
        }
    }
}
