/*
 * Holds the options of a benchmark run and lets any public field or property be read and written
 * as a string through reflection, matched by name without regard to case. Several property setters
 * push their value into the scene at once: camera flags and effect components on
 * GodsCamera.instance, Time.timeScale and the server speed. Those setters need the camera instance
 * to exist. Reapply reruns every setter with the current values. The backend address is loaded
 * lazily from a lookup file the first time backendServer is read, unless it was set first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Seltalia.Client {
  [Serializable]
  public class BenchmarkSettings {
    private const string BackendAddressLookupFile = "\\\\fileserver.example\\share\\DGS2\\BENCHMARK\\benchmark-backend.txt";

    public string scene;
    public string savegame;
    public string preset;
    public bool quitWhenDone;
    public bool loop;
    public bool animateEvilification;
    public bool useProfiler;
    public bool makeScreenshots;
    public string buildOverwrite;
    public string sceneAlias;

    private string _backendServer = "benchmark-backend.example";
    /// <summary>
    /// Not serialized, so a deserialized copy looks up the address again on its first read.
    /// </summary>
    [NonSerialized]
    private bool _backendServerLoaded;
    public string backendServer {
      // The first read loads from the lookup file; setting a value first skips that load.
      get { if (!_backendServerLoaded) { LoadBackendServerAddress(); } return _backendServer; }
      set { _backendServerLoaded = true; _backendServer = value; }
    }
    public int backendPort = 6955;
    public float backendTimeout = 5.0f;
    public float cameraStepSize = 10;
    public float waitBeforeStart = 0.5f;
    public float waitBeforeSample = 1.0f;
    public int samplesPerLocation = 60;
    public int framerateDeltaThreshold = 10;
    public int region = -1;
    public int forcedGCInterval = -1;

    private bool hdr = true;
    public bool HDR {
      get {
        return hdr;
      }
      set {
        hdr = value;
        GodsCamera.instance.Camera.hdr = hdr;
      }
    }
    private bool occlusionCulling = true;
    public bool OcclusionCulling {
      get {
        return occlusionCulling;
      }
      set {
        occlusionCulling = value;
        GodsCamera.instance.Camera.useOcclusionCulling = occlusionCulling;
      }
    }
    private bool colorGrading = true;
    public bool ColorGrading {
      get {
        return colorGrading;
      }
      set {
        colorGrading = value;
        // If the component is missing, only the stored value changes.
        var component = GodsCamera.instance.GetComponent<EvilColorGrading>();
        if (component != null) {
          component.enabled = value;
        }
      }
    }
    private bool deferredTerrain = true;
    public bool DeferredTerrain {
      get {
        return deferredTerrain;
      }
      set {
        deferredTerrain = value;
        var component = GodsCamera.instance.GetComponent<global::Seltalia.Client.DeferredTerrain>();
        if (component != null) {
          component.enabled = value;
        }
      }
    }
    private bool foggyBloomObjects = true;
    public bool FoggyBloomObjects {
      get {
        return foggyBloomObjects;
      }
      set {
        foggyBloomObjects = value;
        var component = GodsCamera.instance.GetComponent<global::Seltalia.Client.FoggyBloomObjects>();
        if (component != null) {
          component.enabled = value;
        }
      }
    }
    private bool glowEffect = true;
    public bool GlowEffect {
      get {
        return glowEffect;
      }
      set {
        glowEffect = value;
        var component = GodsCamera.instance.GetComponent<global::GlowEffect>();
        if (component != null) {
          component.enabled = value;
        }
      }
    }
    private bool ssaoEffect = true;
    public bool SSAOEffect {
      get {
        return ssaoEffect;
      }
      set {
        ssaoEffect = value;
        var component = GodsCamera.instance.GetComponent<global::SSAOEffect>();
        if (component != null) {
          component.enabled = value;
        }
      }
    }
    private float gameSpeed = 0.1f;
    public float GameSpeed {
      get {
        return gameSpeed;
      }
      set {
        gameSpeed = value;
        // The speed is applied locally first. The server call is tried only when a network client
        // exists, and its failures are logged without undoing the local change.
        UnityEngine.Time.timeScale = gameSpeed;
        try {
          if (Seltalia.Internal.Client.NetworkClient.Instance != null) {
            RNetworkServer.SetServerSpeed((float)UnityEngine.Time.timeScale);
          }
        } catch (Exception e) {
          UnityEngine.Debug.LogException(e);
        }
      }
    }

    /// <summary>
    /// Feeds each member's current value back through Set so the property setters apply it to the
    /// scene again. Raw Get keeps nulls as null rather than "[NULL]". Values round-trip through
    /// ToString and Convert.ChangeType, and a member whose conversion fails is skipped without
    /// notice.
    /// </summary>
    public void Reapply() {
      foreach (var memberName in AllFieldsAndProperties) {
        Set(memberName, Get(memberName, true));
      }
    }

    /// <summary>
    /// Produces "(name=value, ...)", using Get's marker strings for missing, null or failing
    /// members.
    /// </summary>
    public override string ToString() {
      var sb = new StringBuilder();
      var first = true;
      sb.Append("(");
      foreach (var memberName in AllFieldsAndProperties) {
        if (!first) {
          sb.Append(", ");
        }
        first = false;
        sb.AppendFormat("{0}={1}", memberName, Get(memberName));
      }
      sb.Append(")");
      return sb.ToString();
    }

    private void LoadBackendServerAddress() {
      // Marked as loaded before anything else, so a failed lookup is not retried; "localhost"
      // stays unless the file supplies an address.
      _backendServerLoaded = true;
      _backendServer = "localhost";
      try {
        if (!string.IsNullOrEmpty(BackendAddressLookupFile) && File.Exists(BackendAddressLookupFile)) {
          // Expects "key = value" lines and skips lines that start with # after trimming or have
          // no '='. Only "address" and "port" are used, and a later line overrides an earlier one.
          foreach (var line in File.ReadAllLines(BackendAddressLookupFile)) {
            if (line.Trim().StartsWith("#")) {
              continue;
            }
            // Splits at the first '=' only, so a value may itself contain '='.
            var lv = line.Split(new char[] { '=' }, 2);
            if (lv.Length < 2) {
              continue;
            }
            var left = lv[0].Trim();
            var right = lv[1].Trim();
            if (left == "address") {
              _backendServer = right;
            }
            if (left == "port" && !int.TryParse(right, out backendPort)) {
              LoggingBase<UnityEngine.Object>.Warn("Failed parsing backend port '" + right + "'.");
            }
          }
        }
      } catch (Exception e) {
        LoggingBase<UnityEngine.Object>.Warn("Failed looking up benchmark backend address.", e);
      }
    }

    /// <summary>
    /// Yields public instance fields first, then public instance properties, with names as
    /// declared.
    /// </summary>
    public static IEnumerable<string> AllFieldsAndProperties {
      get {
        const BindingFlags Flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
        foreach (var @field in typeof(BenchmarkSettings).GetFields(Flags)) {
          yield return @field.Name;
        }
        foreach (var property in typeof(BenchmarkSettings).GetProperties(Flags)) {
          yield return property.Name;
        }
      }
    }

    public static bool HasFieldOrProperty(string memberName) {
      return GetFieldOrProperty(memberName) != null;
    }

    /// <summary>
    /// Converts the text to the member's type with Convert.ChangeType; returns false for an unknown
    /// name or when conversion or assignment throws. Example: Set("LOOP", "true") finds the loop
    /// field and sets it to true.
    /// </summary>
    public bool Set(string memberName, string value) {
      var m = GetFieldOrProperty(memberName);
      if (m == null) {
        return false;
      }
      try {
        ClassTools.SetValue(m, this, Convert.ChangeType(value, ClassTools.GetMemberType(m)));
        return true;
      } catch {
      }
      return false;
    }

    /// <summary>
    /// Returns "[NOT_FOUND]" for an unknown name and "[ERROR]" if reading throws; a null value
    /// gives "[NULL]", or null when raw is true.
    /// </summary>
    public string Get(string memberName, bool raw = false) {
      var m = GetFieldOrProperty(memberName);
      if (m == null) {
        return "[NOT_FOUND]";
      }
      try {
        var v = ClassTools.GetValue(m, this);
        return v == null ? raw ? null : "[NULL]" : v.ToString();
      } catch {
        return "[ERROR]";
      }
    }

    /// <summary>
    /// Fields are searched before properties, so a field wins over a property whose name differs
    /// only in case; a null or empty name returns null.
    /// </summary>
    private static MemberInfo GetFieldOrProperty(string memberName) {
      if (string.IsNullOrEmpty(memberName)) {
        return null;
      }
      const BindingFlags Flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
      foreach (var field in typeof(BenchmarkSettings).GetFields(Flags)) {
        if (Utils.EqualsIgnoreCase(field.Name, memberName)) {
          return field;
        }
      }
      foreach (var property in typeof(BenchmarkSettings).GetProperties(Flags)) {
        if (Utils.EqualsIgnoreCase(property.Name, memberName)) {
          return property;
        }
      }
      return null;
    }
  }
}
