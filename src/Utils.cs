/*
 * General static helpers used across the game: thread and server flags, boot logging, reflection
 * lookups for attributes, string, collection and math extensions, and the on-disk layout for
 * config, logs, maps, key bindings, screenshots and savegames. Savegame paths flow from a name
 * through sanitizing or lookup to a file path, and GetSavegameStream wraps ".d2z" files in gzip
 * streams. The static constructor reads the git HEAD once through GetGitHash, so GitHashHead is
 * set before any other member of Utils is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using Seltalia.Shared;
using TypeUtils = Seltalia.Shared.TypeUtils;
using UnityEditor;
using Logging = Seltalia.Shared.LogSystem.Logging;

public static class Utils
{
    public const int GAMELOGIC_VERSION = 0;
    // the newest scene version which we can load
    public const int SCENE_VERSION_COMPATIBLE = 0;
    // the scene version we use when saving a scene to disk
    public const int SCENE_VERSION_CURRENT = 0;
    // the newest version of a savegame we can load
    public const int SAVE_VERSION_CURRENT = 6;
    // the oldest version that we can load
    public const int SAVE_VERSION_COMPATIBLE = 4;

    /// <summary>
    /// ThreadStatic gives each thread its own copy, which starts as false, so only threads that
    /// call SetServerThread themselves report true, and nothing here resets it.
    /// </summary>
    [ThreadStatic]
    static bool isServerThread;

    /// <summary>
    /// Runs GetGitHashHead during type initialization; that method swallows every exception, so a
    /// missing or unreadable repository leaves GitHashHead empty instead of failing the type.
    /// </summary>
    static Utils()
    {
        GetGitHashHead();
    }

    public static void SetServerThread()
    {
        isServerThread = true;
    }

    public static bool IsServerThread()
    {
        return isServerThread;
    }

    /// <summary>
    /// A single process-wide flag, unlike the per-thread server flag above.
    /// </summary>
    public static bool IsSyncServer { get; private set; }

    public static void SetSyncServer(bool isSyncServer)
    {
        IsSyncServer = isSyncServer;
    }

    public static string LogTimeFolder;

    /// <summary>
    /// The Conditional attribute drops calls to this method at compile time unless NOT_UNITY_EDITOR
    /// is defined where the call is compiled. The output is one line, e.g. "Booting (server)
    /// SceneName 'X'; PlayerCount '2';", with the savegame fields added only when the scene is a
    /// savegame.
    /// </summary>
    [Conditional("NOT_UNITY_EDITOR")]
    public static void LogBoot(
        string serverOrClient,
        string mapName = null,
        int? evilVersion = null,
        string savegameName = null,
        SceneInfo? sceneInfo = null,
        PlayerFaction? localPlayerFaction = null)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("Booting (").Append(serverOrClient).Append(")");
        if (sceneInfo.HasValue)
        {
            SceneInfo scene = sceneInfo.Value;
            if (scene.SceneName != null)
            {
                builder.Append(" SceneName '").Append(scene.SceneName).Append("';");
            }
            if (scene.IsSaveGame())
            {
                builder.Append(" FrameCount '").Append(scene.FrameCount).Append("';");
                builder.Append(" VersionTxt '").Append(scene.VersionTxt).Append("';");
                builder.Append(" OriginalVersionTxt '").Append(scene.OriginalVersionTxt).Append("';");
                builder.Append(" SaveDate '").Append(scene.SaveDate).Append("';");
                builder.Append(" Playtime '").Append(scene.Playtime).Append("';");
                builder.Append(" SavedGameMode '").Append(scene.SavedGameMode).Append("';");
            }
            builder.Append(" PlayerCount '").Append(scene.PlayerCount).Append("';");
        }
        if (savegameName != null)
        {
            builder.Append(" SavegameName '").Append(savegameName).Append("';");
        }
        if (evilVersion != null)
        {
            builder.Append(" EvilVersion '").Append(evilVersion).Append("';");
        }
        if (localPlayerFaction != null)
        {
            builder.Append(" LocalPlayerFaction '").Append(localPlayerFaction).Append("';");
        }
        Logging.Info(builder.ToString());
    }

    ////////////////////////////////////////////////////////////////////////////

    public static string Join< T >( string separator, IEnumerable< T > e )
    {
      // Null elements are written as "<null>" so they still take a slot between separators.
      return String.Join( separator, e.Select<T,string>( x => x == null ? "<null>" : x.ToString() ).ToArray() );
    }

    // Get the attribute from a type or one of its base types
    public static T GetCustomAttributeInHierarchy< T >( this Type self ) where T : Attribute
    {
        Type dummyType;
        return GetCustomAttributeInHierarchy< T >( self, out dummyType );
    }

    // Get the attribute from a type or one of its base types as well as the type it was declared in
    public static T GetCustomAttributeInHierarchy< T >( this Type self, out Type declaringType ) where T : Attribute
    {
        if( self == null )
        {
            declaringType = null;
            return null;
        }

        T attr = TypeUtils.GetCustomAttribute< T >( self );
        if( attr != null )
        {
            declaringType = self;
            return attr;
        }

        if( self.BaseType != null )
        {
            attr = GetCustomAttributeInHierarchy< T >( self.BaseType, out declaringType );
            if( attr != null )
            {
                return attr;
            }
        }

        foreach( var interfaceType in self.GetInterfaces() )
        {
            attr = GetCustomAttributeInHierarchy< T >( interfaceType, out declaringType );
            if( attr != null )
            {
                return attr;
            }
        }

        declaringType = null;
        return null;
    }

    /// <summary>
    /// Lazily yields matches in the same order as the single-attribute lookup: own attributes, then
    /// base types, then interfaces. A null type yields an empty sequence.
    /// </summary>
    public static IEnumerable< T > GetCustomAttributesInHierarchy< T >( this Type self ) where T : Attribute
    {
        if( self == null )
        {
            yield break;
        }

        foreach( var attr in TypeUtils.GetCustomAttributes< T >( self ) )
        {
            if( attr != null )
            {
                yield return attr;
            }
        }

        if( self.BaseType != null )
        {
            foreach( var attr in GetCustomAttributesInHierarchy< T >( self.BaseType ) )
            {
                yield return attr;
            }
        }

        foreach( var interfaceType in self.GetInterfaces() )
        {
            foreach( var attr in GetCustomAttributesInHierarchy< T >( interfaceType ) )
            {
                yield return attr;
            }
        }
    }

    /// <summary>
    /// The value must equal exactly one named member. A combined flags value or an unnamed number
    /// turns into a string that matches no member, and indexing the empty result throws.
    /// </summary>
    public static T GetCustomAttribute< T >( this Enum self ) where T : Attribute
    {
        return TypeUtils.GetCustomAttribute< T >(self.GetType().GetMember(self.ToString())[0]);
    }

    public static string Beautify( this string self )
    {
      return ObjectNames.NicifyVariableName( self );
    }

    public static bool IsStatic( this MemberInfo info )
    {
        // Anything that is not a FieldInfo is cast to PropertyInfo, so only fields and properties
        // are valid input. For properties, the first accessor decides.
        return info is FieldInfo ? ((FieldInfo) info).IsStatic : ((MethodBase) ((PropertyInfo) info).GetAccessors()[0]).IsStatic;
    }

    /// <summary>
    /// Strings are kept whole even though they are enumerable, so a list of names is not split into
    /// characters. Nested collections are flattened to any depth.
    /// </summary>
    public static IEnumerable Flatten( this IEnumerable self )
    {
      foreach( var o in self )
      {
        if( !( o is string ) && o is IEnumerable )
        {
          foreach( var o2 in Flatten( (IEnumerable)o ) )
          {
            yield return o2;
          }
        }
        else
        {
          yield return o;
        }
      }
    }

    public static string ToStringSeparator( this IEnumerable self, string separator = null )
    {
      StringBuilder builder = new StringBuilder();
      foreach( var o in self )
      {
        // The separator is only added once the builder holds text. For ["", "x"] with "," the
        // result is "x", because the empty first item leaves the builder empty.
        if( !String.IsNullOrEmpty( separator ) && builder.Length > 0 )
        {
          builder.Append( separator );
        }
        builder.Append( o != null ? o.ToString() : "<null>" );
      }
      return builder.ToString();
    }

    /// <summary>
    /// Missing keys get a freshly constructed V that is stored before being returned, so later
    /// changes to a reference-type V show up in the dictionary.
    /// </summary>
    public static V GetOrInit< K, V >( this Dictionary< K, V > self, K key ) where V : new()
    {
      V value;
      if( self.TryGetValue( key, out value ) )
      {
        return value;
      }

      value = new V();
      self.Add( key, value );
      return value;
    }

    public static string FormatTime_MM_SS( float seconds )
    {
      // Fractions are truncated before the split, e.g. 125.7 becomes 125, which gives "02:05".
      // Minutes are not capped, so 6000 seconds gives "100:00".
      return string.Format( "{0:00}:{1:00}", (int) seconds / 60, (int) seconds % 60 );
    }

    public static bool ArrayEquals<T>(this T[] array1, T[] array2)
    {
        // Two null arrays count as equal. Otherwise elements are compared pairwise with
        // object.Equals, so null elements match only other nulls.
        if (array1 == null)
        {
            return array2 == null;
        }
        if (array2 == null)
        {
            return array1 == null;
        }

        if (array1.Length != array2.Length)
        {
            return false;
        }

        for (int i = 0; i < array1.Length; i++)
        {
            if (!Equals(array1[i], array2[i]))
            {
                return false;
            }
        }

        return true;
    }

    public static int ArrayHashCode<T>(this T[] array)
    {
        if (array == null)
        {
            // A null array and an empty array both hash to 0, because the loop never runs on an
            // empty one.
            return 0;
        }

        const int prime = 39916801;

        int hash = 0;
        for (int i = 0; i < array.Length; i++)
        {
            // Elements are folded in order, so reordering the array generally changes the result.
            // Null elements contribute 0.
            hash = hash * (array[i] == null ? 0 : array[i].GetHashCode()) * 2687 + prime;
        }

        return hash;
    }

    ////////////////////////////////////////////////////////////////////////////

    public static string StripStart( this string s, string prefix )
    {
      if( s == null )
      {
        return null;
      }

      // Only one leading prefix is removed, so "abcabc" stripped of "abc" gives "abc".
      if( s.StartsWith( prefix ) )
      {
        return s.Substring( prefix.Length );
      }

      return s;
    }

    public static string StripEnd( this string s, string suffix )
    {
        if (s == null)
        {
            return null;
        }

        if (s.EndsWith(suffix))
        {
            return s.Substring(0, s.Length - suffix.Length);
        }

        return s;
    }

    /// <summary>
    /// Only the space character starts a new word. After "a-b" or a tab the next letter stays as it
    /// is, while "hello  world" becomes "Hello  World".
    /// </summary>
    public static string ToUpperFirstOfWords( this string s )
    {
      bool firstLetter = true;
      char[] letters = s.ToCharArray();
      for( int i = 0; i < letters.Length; i++)
      {
        if(letters[i] == ' ')
        {
          firstLetter = true;
        }
        else if( firstLetter )
        {
          letters[i] = char.ToUpperInvariant( letters[i] );
          firstLetter = false;
        }
      }
      return new string( letters );
    }

    public static float Gauss( float x, float middle, float variance )
    {
      var z = ( x - middle ) / variance;
      var e = -0.5f * z * z;
      // This is a normal density curve scaled by 100, with the "variance" argument used as the
      // divisor of the distance. At x == middle with variance 1 it returns 100 / sqrt(2π), about
      // 39.89.
      return 100.0f / ( variance * MathEx.Sqrt( 2.0f * MathEx.PI ) ) * MathEx.Exp( e );
    }

    public static bool ContainsIgnoreCase( this string s, string containment )
    {
      // A null string counts as containing only a null or empty search text.
      if( s == null )
      {
        return string.IsNullOrEmpty( containment );
      }
      return s.IndexOf( containment, StringComparison.InvariantCultureIgnoreCase ) >= 0;
    }

    public static bool EqualsIgnoreCase( this string s1, string s2 )
    {
      return string.Equals( s1, s2, StringComparison.InvariantCultureIgnoreCase );
    }

    public static bool EnumerableEquals< T >( this IEnumerable< T > e1, IEnumerable< T > e2 )
    {
      if( e1 == null )
      {
        return e2 == null;
      }
      else if( e2 == null )
      {
        return false;
      }

      var enumerator1 = e1.GetEnumerator();
      var enumerator2 = e2.GetEnumerator();

      while( enumerator1.MoveNext() )
      {
        if( !enumerator2.MoveNext() )
        {
          return false;
        }

        T item1 = enumerator1.Current;
        T item2 = enumerator2.Current;
        if( item1 == null )
        {
          if( item2 != null )
          {
            return false;
          }
          continue;
        }
        else if( item2 == null )
        {
          return false;
        }

        if( !item1.Equals( item2 ) )
        {
          return false;
        }
      }

      if( enumerator2.MoveNext() )
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// These are generic wrappers so they can be passed as method-group predicates, for example to
    /// LINQ filters.
    /// </summary>
    public static bool IsNull< T >( T t ) where T : class
    {
      return t == null;
    }

    public static bool NotNull< T >( T t ) where T : class
    {
      return t != null;
    }

    public static bool IsValid< T >( T t ) where T : IValidatableObject
    {
      return t.IsValid();
    }

    public static bool IsNotValid< T >( T t ) where T : IValidatableObject
    {
      return !t.IsValid();
    }

    public static Pos RandomPointInsideCircle( float radius )
    {
      // The square root of the random factor spreads points evenly over the disk's area. A plain
      // uniform distance would crowd points toward the center.
      float distW = radius * MathEx.Sqrt( RandomUtil.NextFloat() );
      float angleW = 2 * MathEx.PI * RandomUtil.NextFloat();
      return new Pos( distW * MathEx.Cos( angleW ), distW * MathEx.Sin( angleW ) );
    }

    public static bool AlmostEquals( this float target, float second, float floatDiff )
    {
      // The comparison is strict, so 1 and 1.5 with a tolerance of 0.5 are not almost equal.
      return MathEx.Abs( target - second ) < floatDiff;
    }

    public static Exception ModifyMessage( this Exception exception, string prefix = null, string postfix = null )
    {
      // The message is changed by writing a non-public instance field, looked up under either name
      // on the runtime type. If neither is found, the exception is returned unchanged. The same
      // instance is returned so this call can be used inside a throw expression.
      var messageField = exception.GetType().GetField( "message", BindingFlags.Instance | BindingFlags.NonPublic )
        ?? exception.GetType().GetField( "_message", BindingFlags.Instance | BindingFlags.NonPublic );
      if( messageField != null )
      {
        var message = (string) messageField.GetValue( exception );
        if( !string.IsNullOrEmpty( prefix ) )
        {
          message = prefix + ' ' + message;
        }
        if( !string.IsNullOrEmpty( postfix ) )
        {
          message = message + ' ' + postfix;
        }
        messageField.SetValue( exception, message );
      }

      return exception;
    }

    static object[] EmptyObjectArray = new object[] { };

    ////////////////////////////////////////////////////////////////////////////

    static string appDataPath = null;

    public static string ResolveDataPath( string subPath, bool raw = false )
    {
        return subPath;
    }

    public static string GetDungeons2Path()
    {
        // All per-user data (config, logs, savegames, user key bindings, screenshots) sits under
        // this folder below the roaming application-data folder.
        return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Quatetro Media"), "Dungeons 2");
    }

    public static string GetConfigFilePath()
    {
      return Path.Combine( GetDungeons2Path(), "config.cfg" );
    }

    public static string GetLoggingPath()
    {
      return Path.Combine(GetDungeons2Path(), "logging");
    }

    const string cMapDir = "mapexports";

    /// <summary>
    /// This is a relative folder, so it is resolved against the current working directory, not the
    /// per-user folder.
    /// </summary>
    public static string GetMapPath()
    {
      return cMapDir;
    }

    public static string GetMapPath( string sceneName )
    {
      // Finds an existing file whose name matches case-insensitively so the on-disk spelling is
      // kept. The result always ends in ".map", whatever the matched file's extension.
      // Directory.GetFiles throws if the folder does not exist.
      foreach( var file in Directory.GetFiles( GetMapPath() ) )
      {
        var fileName = Path.GetFileNameWithoutExtension( file );
        if( EqualsIgnoreCase( sceneName, fileName ) )
        {
          return Path.Combine( GetMapPath(), fileName + ".map" );
        }
      }

      return Path.Combine( GetMapPath(), sceneName + ".map" );
    }

    const string cSavegameDir = "savegames";

    public static string GetSavegamePath()
    {
      return Path.Combine( GetDungeons2Path(), cSavegameDir );
    }

    public static string GetAlternativeLoadgamePath()
    {
        // Because this returns null, the alternative-folder branches in the savegame helpers below
        // are skipped.
        return null;
    }

    public static string GetDefaultKeyBindingPath()
    {
      // The shipped default file is a relative path, while the user copy below lives in the
      // per-user folder. Both are chosen by Config.KeyboardScheme.
      return "keybindings-" + Config.KeyboardScheme + ".txt";
    }

    public static string GetUserKeyBindingPath()
    {
      return Path.Combine( GetDungeons2Path(), "keybindings-" + Config.KeyboardScheme + ".txt" );
    }

    public static string GetScreenshotPath()
    {
      return Path.Combine( GetDungeons2Path(), "Screenshots" );
    }

    public static Stream GetSavegameStream( string path, bool write )
    {
      // Writing uses FileMode.Create, which truncates an existing file. The file is shared for
      // read and write and uses a 64 KiB buffer. The caller owns the returned stream and must
      // dispose it.
      var fileStream = new FileStream(path, write ? FileMode.Create : FileMode.Open, write ? FileAccess.Write : FileAccess.Read, FileShare.ReadWrite, 1 << 16);
      // Only the ".d2z" extension, compared case-insensitively, gets gzip wrapping. Any other path
      // returns the raw file stream.
      if( EqualsIgnoreCase( Path.GetExtension( path ), ".d2z" ) )
      {
        if( write )
        {
          var zipStream = new GZipOutputStream(fileStream);
          // Level 1 is the fastest, lightest gzip compression, which keeps saving quick at the
          // cost of file size.
          zipStream.SetLevel(1);
          return zipStream;
        }
        return new GZipInputStream(fileStream);
        
      }
      return fileStream;
    }

    public static string[] GetSavegameFilenames()
    {
      IEnumerable< string > files = EvilEnumerable.Empty<string>();

      if( Directory.Exists( GetSavegamePath() ) )
      {
        files = ListUtils.Concat( files, Directory.GetFiles( GetSavegamePath(), "*.d2z" ) );
      }

      var loadgamePath = GetAlternativeLoadgamePath();
      if( loadgamePath != null && Directory.Exists( loadgamePath ) )
      {
        files = ListUtils.Concat( files, Directory.GetFiles( loadgamePath, "*.d2z" ) );
      }

      // Names are returned without extension, which is the form GetSavegamePath(string) expects
      // back. A missing folder gives an empty array.
      return files.Select( Path.GetFileNameWithoutExtension ).ToArray();
    }

    public static string GetSavegamePathSanatized( string savename )
    {
      if( string.IsNullOrEmpty( savename ) )
      {
        return null;
      }

      var sanatizedSavename = SanatizeFilename( savename );

      // This is meant for names typed by the user. For example, "Café Été!" becomes
      // "Cafe_Ete_.d2z" in the savegame folder.
      return Path.Combine( GetSavegamePath(), sanatizedSavename + ".d2z" );
    }

    /// <summary>
    /// Takes a name as listed by GetSavegameFilenames, without sanitizing it. The alternative
    /// folder is used only when the file is missing from the main folder but exists there.
    /// </summary>
    public static string GetSavegamePath( string inFileName )
    {
      if( string.IsNullOrEmpty( inFileName ) )
      {
        return null;
      }

      var inFilePlusExtension = inFileName + ".d2z";

      var savegamePath = Path.Combine( GetSavegamePath(), inFilePlusExtension );
      var extraLoadgamePath = GetAlternativeLoadgamePath();
      if( extraLoadgamePath != null && !File.Exists( savegamePath ) )
      {
        var extraSavePath = Path.Combine( extraLoadgamePath, inFilePlusExtension );
        if( File.Exists( extraSavePath ) )
        {
          return extraSavePath;
        }
      }

      return savegamePath;
    }

    private static string SanatizeFilename( string savename )
    {
      char[] nameArray = RemoveDiacritics( savename ).ToCharArray();
      for( int i = 0; i < nameArray.Length; ++i )
      {
        var c = nameArray[i];
        // Anything other than ASCII letters and digits, including spaces and accented letters left
        // after diacritic removal, becomes an underscore.
        if( ( ( c >= 'a' && c <= 'z' ) || ( c >= 'A' && c <= 'Z' ) || ( c >= '0' && c <= '9' ) ) == false )
        {
          c = '_';
        }

        nameArray[i] = c;
      }
      savename = new string( nameArray );

      // remove all double occurences of "_"
      for( ; savename.Contains( "__" ); savename = savename.Replace( "__", "_" ) ) { }

      // Keeps only the last 250 characters. A 300-character name loses its first 50, which keeps
      // room for the folder and extension within path length limits.
      int cutOfs = Math.Max( savename.Length - 250, 0 );

      return savename.Substring( cutOfs, savename.Length - cutOfs );
    }

    private static string RemoveDiacritics( string text )
    {
      // FormD splits accented letters into a base letter plus combining marks. Dropping the
      // non-spacing marks and recomposing with FormC turns "é" into "e".
      var normalized = text.Normalize( NormalizationForm.FormD );

      var builder = new StringBuilder();
      foreach( char c in normalized )
      {
        var cat = CharUnicodeInfo.GetUnicodeCategory( c );
        if( cat != UnicodeCategory.NonSpacingMark )
        {
          builder.Append( c );
        }
      }

      return builder.ToString().Normalize( NormalizationForm.FormC );
    }

    private static string TryGetMonoVersion()
    {
        // The internal display-name method only exists on the Mono runtime. Elsewhere the type
        // lookup returns null and the fallback text is returned.
        var type = Type.GetType("Mono.Runtime");
        if (type != null)
        {
            var displayName = type.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static);
            if (displayName != null)
            {
                return (string)displayName.Invoke(null, null);
            }
        }


        return "Couldn't read mono version";
    }

    public static string GetEnvironmentInformation()
    {
        StringBuilder builder = new StringBuilder();

        builder.AppendLine("--- Environment information ---");

        try
        {
            builder.Append("Machine: ").AppendLine(Environment.MachineName);
            // The quoted separators are written literally, so the culture's time separator cannot
            // replace ':'. The output looks like "2000-01-31 13:05:09 (UTC)".
            builder.Append("Now: ").AppendLine(DateTime.UtcNow.ToString("yyyy\"-\"MM\"-\"dd HH\":\"mm\":\"ss \"(UTC)\""));
            builder.Append("CurrentDirectory: ").AppendLine(Environment.CurrentDirectory);
            builder.Append("Env.OSVersion: ").AppendLine(Environment.OSVersion.ToString());
            builder.Append("Env.Version: ").AppendLine(Environment.Version.ToString());

            builder.Append("MonoVersion: ").AppendLine(TryGetMonoVersion());

            builder.Append("Environment.GetEnvironmentVariables:");
            // Every environment variable is written onto one line as space-separated key=value
            // pairs.
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
            {
                builder.Append(" ").Append(entry.Key).Append("=").Append(entry.Value);
            }
            builder.AppendLine();

            string head;
            string hash;
            if (GetGitHash(out head, out hash))
            {
                builder.Append("HEAD: ").AppendLine(head);
                builder.Append("Commit hash: ").AppendLine(hash);
            }
        }
        catch (Exception ex)
        {
            builder.AppendLine(ex.ToString());
        }

        return builder.ToString();
    }

    public static string GitHashHead { get; private set; }

    /// <summary>
    /// For a branch, the result is the first 7 hash characters, a space and the ref name. The ref
    /// name is blanked for master, which leaves a trailing space. For a detached HEAD, the hash is
    /// empty, so the result is a space followed by the raw HEAD content.
    /// </summary>
    public static void GetGitHashHead()
    {
      try
      {
        GitHashHead = String.Empty;
        string head, hash;
        if( GetGitHash( out head, out hash ) )
        {
          if( head == "refs/heads/master" )
          {
            head = String.Empty;
          }

          // 7 characters is a pretty good length for such a hash
          if( hash.Length > 7 )
          {
            hash = hash.Substring( 0, 7 );
          }

          GitHashHead = hash + " " + head;
        }
      }
      catch {  }
    }

    /// <summary>
    /// Walks up from the current directory until a folder holding a ".git" directory is found. It
    /// returns false after the root, when GetDirectoryName yields null or empty. A symbolic HEAD
    /// such as "ref: refs/heads/x" is followed to the ref file, whose text becomes the hash. A ref
    /// file that cannot be read throws to the caller.
    /// </summary>
    public static bool GetGitHash( out string head, out string hash )
    {
      var path = Environment.CurrentDirectory;
      while( true )
      {
        string gitPath = Path.Combine( path, ".git" );
        if( Directory.Exists( gitPath ) )
        {
          head = File.ReadAllText( Path.Combine( gitPath, "HEAD" ) ).Trim();

          if( head.StartsWith( "ref:" ) )
          {
            head = StripStart( head, "ref:" ).Trim();
            var refPath = Path.Combine( gitPath, head );

            hash = File.ReadAllText( refPath ).Trim();
          }
          else
          {
            hash = string.Empty;
          }

          return true;
        }

        path = Path.GetDirectoryName(path);
        if (string.IsNullOrEmpty(path))
        {
            head = string.Empty;
            hash = string.Empty;
            return false;
        }
      }
    }

    public static void DumpMemoryInfo( string text )
    {
    }

    /// <summary>
    /// Pads the shorter sequence with default values. For [1,2,3] and ["a"] it yields (1,"a"),
    /// (2,null), (3,null). Once the second enumerator reports its end, it is not advanced again.
    /// </summary>
    public static IEnumerable< Pair< U, V > > Zip< U, V >( this IEnumerable< U > z1, IEnumerable< V > z2 )
    {
      var en1 = z1.GetEnumerator();
      var en2 = z2.GetEnumerator();
      bool en2Exhausted = false;
      while( en1.MoveNext() )
      {
        if( !en2Exhausted && en2.MoveNext() )
        {
          yield return Pair.Create( en1.Current, en2.Current );
        }
        else
        {
          yield return Pair.Create( en1.Current, default( V ) );
          en2Exhausted = true;
        }
      }

      if( !en2Exhausted )
      {
        while( en2.MoveNext() )
        {
          yield return Pair.Create( default( U ), en2.Current );
        }
      }
    }

    /// <summary>
    /// Compacts both lists in place, removing every index for which match returns true, and returns
    /// how many were removed. otherList must be at least as long as list. match always receives
    /// original indices, because writes go only to positions below read. For [a,b,c,d] with 1 and 2
    /// matching, d moves to slot 1, both lists are cut to two items, and 2 is returned.
    /// </summary>
    public static int RemoveAll< U, V >( this List< U > list, Func< int, bool > match, List< V > otherList )
    {
      int listCount = list.Count;
      int free = 0;
      while( free < listCount && !match( free ) )
      {
        free++;
      }

      // If nothing matches, neither list is touched.
      if( free >= listCount )
      {
        return 0;
      }

      int read = free + 1;
      while( read < listCount )
      {
        while( read < listCount && match( read ) )
        {
          read++;
        }

        if( read < listCount )
        {
          otherList[free] = otherList[read];
          list[free++] = list[read++];
        }
      }

      otherList.RemoveRange( free, listCount - free );
      list.RemoveRange( free, listCount - free );
      return listCount - free;
    }
}
