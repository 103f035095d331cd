/*
 * Saves and loads GameData and GameSettings as BinaryFormatter files with fixed relative names, so
 * they resolve against the process's working directory. Both loaders follow the same steps: read
 * only if the file exists, deserialize through SaveDataBinder, and return a freshly constructed
 * default object whenever the file is absent or deserialization throws. As a result, callers never
 * receive null from a load. A type rejected by the binder surfaces as an exception inside the try,
 * so such a file also yields defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class GameDataSerializer{

    public static GameData load()
    {
       // get old data from file
        GameData gameDataNew = new GameData();
        GameData gameData = null;

        string filename = "nauticrawlGameData";

        if (File.Exists(filename))
        {
            // Opening the file sits outside the try, so an exception while opening it reaches the
            // caller instead of producing defaults.
            Stream openFileStream = File.OpenRead(filename);
            BinaryFormatter deserializer = new BinaryFormatter();
            // The binder decides which types the stream may create; the save methods set none
            // because they only write.
            deserializer.Binder = new SaveDataBinder();

            try{
                gameData = (GameData)deserializer.Deserialize(openFileStream);
            }catch{
                gameData = null;
            }

            openFileStream.Close();

        }

        if(gameData == null)
        {
            gameData = gameDataNew;
        }
        return gameData;
    }

    public static void save(GameData gameData)
    {
        Stream SaveFileStream = File.OpenWrite("nauticrawlGameData");

        BinaryFormatter serializer = new BinaryFormatter();
        serializer.Serialize(SaveFileStream, gameData);
        SaveFileStream.Close();

    }

    public static GameSettings loadSettings()
    {
        string filename = "nauticrawlGameSettings";

        GameSettings gameSettingsNew = new GameSettings();
        GameSettings gameSettings = null;

        if (File.Exists(filename))
        {
            Stream openFileStream = File.OpenRead(filename);
            BinaryFormatter deserializer = new BinaryFormatter();
            deserializer.Binder = new SaveDataBinder();

            try{
                gameSettings = (GameSettings)deserializer.Deserialize(openFileStream);
            }catch{
                gameSettings = null;
            }

            openFileStream.Close();

        }

        if(gameSettings == null)
        {
            gameSettings = gameSettingsNew;
        }
        return gameSettings;
    }

    public static void saveSettings(GameSettings gameSettings)
    {
        Stream SaveFileStream = File.OpenWrite("nauticrawlGameSettings");

        BinaryFormatter serializer = new BinaryFormatter();
        serializer.Serialize(SaveFileStream, gameSettings);
        SaveFileStream.Close();
    }

}

// Only lets the game's own data types, primitives, arrays and lists be read back from a save file.
class SaveDataBinder : SerializationBinder {

    public override Type BindToType(string assemblyName, string typeName)
    {
        // Both names are read from the stream. Type.GetType returns null when they cannot be
        // resolved, and that case is rejected the same way as a disallowed type.
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if(type != null && isAllowed(type))
        {
            return type;
        }
        throw new SerializationException("Unexpected type in save data: " + typeName);
    }

    /// <summary>
    /// Recursive check: arrays are judged by their element type, and generics must be List&lt;T&gt;
    /// with each argument allowed. So int[] and List&lt;List&lt;int&gt;&gt; pass, while
    /// Dictionary&lt;string,int&gt; fails.
    /// </summary>
    static bool isAllowed(Type type)
    {
        if(type.IsArray)
        {
            return isAllowed(type.GetElementType());
        }
        if(type.IsGenericType)
        {
            if(type.GetGenericTypeDefinition() != typeof(List<>))
            {
                return false;
            }
            foreach(Type arg in type.GetGenericArguments())
            {
                if(!isAllowed(arg))
                {
                    return false;
                }
            }
            return true;
        }
        if(type.IsPrimitive || type == typeof(string))
        {
            return true;
        }
        // Enums and structs are judged only by assembly, since they are not primitive: one defined
        // in the game passes, while a framework one such as DateTime fails.
        return type.Assembly == typeof(GameData).Assembly;
    }
}
