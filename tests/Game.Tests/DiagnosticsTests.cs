/*
 * Checks the scanning and reporting components: texture leak finders and CSV reporters, normal
 * checkers, bounds fixers, a system report and a camera component cleaner. Each test starts from
 * Host.Reset, creates textures, meshes and renderers, and runs the component through Host.Step or
 * a direct call. It then counts matching log lines or reads the written CSV.
 */
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// Scanners and reporters: textures, normals, bounds, memory.
public class DiagnosticsTests
{
    /// <summary>
    /// Counts log lines that contain the fragment, not occurrences within a line.
    /// </summary>
    static int Count(string part) => Host.Log.Count(l => l.Contains(part));

    /// <summary>
    /// Builds a mesh with only normals set.
    /// </summary>
    static Mesh MeshWithNormals(params Vector3[] normals) => new Mesh { normals = normals };

    [Fact]
    public void LeakFinder_counts_unnamed_textures()
    {
        Host.Reset();
        new Texture2D(4, 2);
        new Texture2D(8, 8) { name = "Named" };
        Scene.Add<LeakFinder>().AnalyzeTextures();
        Assert.Equal(1, Count("[Leak Candidate] Size: 4x2"));
        // Only the unnamed 4x2 texture is a leak candidate, while both textures count toward the
        // total.
        Assert.Contains("Total Textures: 2 | No Name Textures: 1", Host.Log);
    }

    [Fact]
    public void SkinnedMeshNormalChecker_logs_one_line_per_mesh_with_bad_normals()
    {
        Host.Reset();
        var bad = Scene.Add<SkinnedMeshRenderer>(name: "Bad");
        bad.sharedMesh = MeshWithNormals(Vector3.zero, Vector3.one, Vector3.up);
        Scene.Add<SkinnedMeshRenderer>(name: "Good").sharedMesh = MeshWithNormals(Vector3.up, new Vector3(0, 0, 0.9995f));
        // Empty has no mesh and must be skipped.
        Scene.Add<SkinnedMeshRenderer>(name: "Empty");
        Scene.Add<SkinnedMeshNormalChecker>();
        Host.Step();
        // Bad holds a zero normal and one of length √3, yet is logged only once, and Good's length
        // of 0.9995 passes.
        Assert.Equal(1, Count("[法線異常]"));
        Assert.Equal(1, Count("Bad の法線が未正規化"));
    }

    [Fact]
    public void InvalidNormalScanner_logs_every_bad_normal()
    {
        Host.Reset();
        var mf = Scene.Add<MeshFilter>(name: "Rock");
        mf.sharedMesh = MeshWithNormals(Vector3.up, Vector3.zero, new Vector3(0, 0.998f, 0));
        Scene.Add<InvalidNormalScanner>();
        Host.Step();
        // The zero normal and the normal of length 0.998 are each logged on their own line, so
        // this scanner rejects a deviation of 0.002; index 2 names the second of them.
        Assert.Equal(2, Count("[Mesh法線異常] Rock"));
        Assert.Equal(1, Count("法線[2]"));
    }

    [Fact]
    public void RendererBoundsFixer_resets_empty_skinned_bounds_once()
    {
        Host.Reset();
        var smr = Scene.Add<SkinnedMeshRenderer>(name: "Body");
        var filter = Scene.Add<MeshFilter>(name: "Ok");
        filter.sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
        filter.gameObject.AddComponent<MeshRenderer>();
        Scene.Add<RendererBoundsFixer>();
        Host.Step();
        Host.Step();
        // Over two frames, the skinned renderer with empty bounds is given size 5 and logged once,
        // and the mesh renderer with valid bounds is not reported.
        Assert.Equal(Vector3.one * 5f, smr.localBounds.size);
        Assert.Equal(1, Count("[Bounds異常] Body"));
        Assert.Equal(1, Count("[修正] Body"));
        Assert.Equal(0, Count("Ok の描画範囲"));
    }

    [Fact]
    public void MeshBoundsFixer_repairs_transform_and_bounds()
    {
        Host.Reset();
        var mesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(2, 4, 6) } };
        var fixer = Scene.Add<MeshBoundsFixer>(f =>
        {
            f.gameObject.AddComponent<SkinnedMeshRenderer>().sharedMesh = mesh;
            f.transform.localPosition = new Vector3(float.NaN, 0, 0);
            Scene.Set(f, "_fallbackPosition", new Vector3(1, 2, 3));
        });
        // A NaN position found at start is replaced by the fallback (1,2,3).
        Assert.Equal(new Vector3(1, 2, 3), fixer.transform.localPosition);
        fixer.transform.localScale = new Vector3(1, float.PositiveInfinity, 1);
        fixer.RequestFix();
        Assert.Equal(Vector3.one, fixer.transform.localScale);
        Assert.Equal(new Vector3(1, 2, 3), fixer.transform.localPosition);
        Assert.Equal(new Vector3(1, 2, 3), mesh.bounds.center);
        // RequestFix replaces the infinite scale with one and keeps the valid position; the
        // renderer gets local bounds of size 10, while the mesh bounds keep the vertex midpoint
        // (1,2,3).
        Assert.Equal(Vector3.one * 10f, fixer.GetComponent<SkinnedMeshRenderer>().localBounds.size);

        var lone = Scene.Add<MeshBoundsFixer>(name: "Lone");
        Assert.False(lone.enabled);
        // With no renderer, the fixer disables itself and logs the object's name.
        Assert.Contains("[Lone] No Renderers found. Disabling component.", Host.Log);
    }

    [Fact]
    public void VRSystemDiagnostic_reports_graphics_memory_and_objects()
    {
        Host.Reset();
        new Texture2D(1024, 512, TextureFormat.RGBA32, false);
        new GameObject("A");
        Scene.Add<VRSystemDiagnostic>().PrintDiagnostic();
        var report = Host.Log.Single(l => l.StartsWith("--- VR Diagnostic Report"));
        // 1024 × 512 pixels × 4 bytes is 2,097,152 bytes, reported as 2 MB; the two active objects
        // are A and the diagnostic's own object.
        Assert.Contains("Graphics(VRAM): 2 MB", report);
        Assert.Contains("Active Objects: 2", report);
    }

    /// <summary>
    /// Sets the file name, calls the private ExportToCSV, reads the file from where each reporter
    /// type writes it, then deletes it; TextureLeakReporter writes beside the data folder, the
    /// others inside it.
    /// </summary>
    static string[] Export(MonoBehaviour reporter, string file)
    {
        Scene.Set(reporter, "_fileName", file);
        Host.Call(reporter, "ExportToCSV");
        var path = reporter is TextureLeakReporter ? Path.Combine(Application.dataPath, "..", file) : Path.Combine(Application.dataPath, file);
        var lines = File.ReadAllLines(path);
        File.Delete(path);
        return lines;
    }

    [Fact]
    public void TextureLeakReporters_write_one_csv_row_per_texture()
    {
        Host.Reset();
        new Texture2D(64, 32, TextureFormat.RGBA32, false) { name = "a,b" };
        new Texture2D(2, 2);

        var v1 = Export(Scene.Add<TextureLeakReporter>(), "b3_v1.csv");
        Assert.Equal("Name,Width,Height,Format,MipMaps,GraphicsMemorySize(KB)", v1[0]);
        // The comma in the name becomes an underscore, and 64 × 32 × 4 bytes gives 8 KB with one
        // mip level.
        Assert.Contains("a_b,64,32,RGBA32,1,8", v1);
        // The unnamed 2x2 texture has two mip levels, and its few bytes show as 0 KB.
        Assert.Contains("<No Name>,2,2,RGBA32,2,0", v1);
        Assert.Contains("Total Textures recorded: 2", Host.Log);

        var v2 = Export(Scene.Add<TextureLeakReporterV2>(), "b3_v2.csv");
        // V2 drops the MipMaps column and writes only the header and the two rows.
        Assert.Equal(new[] { "Name,Width,Height,Format,GraphicsMemorySize(KB)", "a_b,64,32,RGBA32,8", "<No Name>,2,2,RGBA32,0" }, v2);

        Host.Call(Scene.Add<TextureLeakReporterV2>(r => Scene.Set(r, "_fileName", "no-dir/x.csv")), "ExportToCSV");
        // A path into a missing folder logs exactly one save error.
        Assert.Equal(1, Host.LogEntries.Count(e => e.type == LogType.Error && e.text.StartsWith("Failed to save CSV")));
    }

    [Fact]
    public void TextureLeakReporterV3_exports_on_start()
    {
        Host.Reset();
        Directory.Delete(Application.dataPath, true);   // as on a clean machine
        new Texture2D(16, 16, TextureFormat.RGBA32, false) { name = "T" };
        Scene.Add<TextureLeakReporterV3>(r => Scene.Set(r, "_fileName", "b3_v3.csv"));
        Host.Step();
        var path = Path.Combine(Application.dataPath, "b3_v3.csv");
        // The data folder was removed, yet the export on start still writes the file there; 16 ×
        // 16 × 4 bytes is 1 KB.
        Assert.Contains("T,16,16,RGBA32,1", File.ReadAllLines(path));
        File.Delete(path);
        // The summary line reports one texture written.
        Assert.Equal(1, Count("1 枚のデータを書き出しました"));
    }

    [Fact]
    public void AutoHandCameraSelectiveCleaner_removes_listed_components_by_exact_name_at_start()
    {
        Host.Reset();
        var cam = Scene.Add<Camera>();
        cam.gameObject.AddComponent<Light>();
        cam.gameObject.AddComponent<BoxCollider>();
        cam.gameObject.AddComponent<AudioSource>();
        Scene.Add<AutoHandCameraSelectiveCleaner>(x =>
        {
            x.targetCameras = new[] { null, cam };
            // Names are compared exactly, so "audioSource" does not match AudioSource, and the
            // null camera is skipped.
            x.removeComponentNames = new[] { "Light", "BoxCollider", "audioSource" };
        });
        Host.Step();
        Assert.Null(cam.GetComponent<Light>());
        Assert.Null(cam.GetComponent<BoxCollider>());
        Assert.NotNull(cam.GetComponent<AudioSource>());
        // Light and BoxCollider are removed, AudioSource stays, and exactly two log lines mention
        // the cleaner.
        Assert.Equal(2, Count("AutoHandCameraSelectiveCleaner"));
    }
}
