/*
 * Checks navigation volumes and self-removing nodes against box colliders, then the material
 * editor, camera motion, plant randomisation, the VR device manager singleton and the frame
 * counter. Solids and nodes are built with small local helpers. Cell layouts are rebuilt by
 * calling InitializeCells after the transforms are set. Later steps in each test reuse the objects
 * made earlier, so the order of the assertions matters.
 */
using UnderwaterShaderExample;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VR;
using VRStandardAssets.Utils;
using Xunit;

public class NavAndVRTests : EnvironmentTest
{
    /// <summary>
    /// Places a box of the given size at the point and puts its object on the given layer, 0 by
    /// default.
    /// </summary>
    private static void Solid(float x, float y, float z, Vector3 size, int layer = 0) { Box(Make("Solid", new Vector3(x, y, z)), size, false).gameObject.layer = layer; }

    /// <summary>
    /// Makes a node with a 0.1 sphere collider tied to the volume. The volume may be null, as in
    /// the hiding-zone test.
    /// </summary>
    private static AutoremovableNode Node(Vector3 position, NavVolume volume)
    {
        var go = Make("Node", position);
        go.AddComponent<SphereCollider>().radius = 0.1f;
        var node = go.AddComponent<AutoremovableNode>();
        node.navVolume = volume;
        return node;
    }

    [Fact]
    public void H9_NavVolumeCellsAndOcclusionAndNodesCentreOrGo()
    {
        var volume = Add<NavVolume>("Volume");
        // ignoreLayers is a bit mask, so 1 << 8 excludes layer 8. The second solid, placed on that
        // layer, is expected not to occlude its cells.
        volume.oppositeCorner = Make("Corner", new Vector3(6, 4, 4)).transform; volume.ignoreLayers = 1 << 8;
        Solid(1, 1.5f, 2, new Vector3(2, 3, 4));
        Solid(4, 3, 2, new Vector3(4, 1, 4), 8);
        volume.InitializeCells();
        Assert.Equal(12, volume.Length);
        Assert.True(volume[0, 1, 0].ocluded && volume[1, 0, 1].ocluded);
        Assert.False(volume[1, 1, 0].ocluded || volume[2, 1, 1].ocluded);
        // A span of (6,4,4) split into 12 cells gives 3 by 2 by 2 cells of 2 units each. Cell
        // [2,1,1] then centres at 2×(2,1,1)+(1,1,1) = (5,3,3).
        Assert.Equal(new Vector3(5, 3, 3), volume[2, 1, 1].position);
        volume.transform.position = new Vector3(10, 0, 0); volume.oppositeCorner.position = new Vector3(16, 4, 4);
        // Rebuilding after the move takes the new transform, so the same cell centres 10 further
        // along x.
        volume.InitializeCells();
        Assert.True(volume[0, 0, 0].ocluded && !volume[0, 1, 0].ocluded && volume[2, 1, 1].position == new Vector3(15, 3, 3));

        Solid(100, -0.5f, 0, new Vector3(20, 1, 20));
        Solid(98.4f, 1, 0, new Vector3(1, 4, 20));
        Solid(101.6f, 1, 0, new Vector3(1, 4, 20));
        AutoremovableNode kept = Node(new Vector3(100.3f, 0.5f, 0), volume), nearWall = Node(new Vector3(100.9f, 0.5f, 5), volume);
        Host.Step();
        // shouldCenter is set only after the first step. The node near the wall is expected to be
        // destroyed rather than moved.
        kept.shouldCenter = nearWall.shouldCenter = true;
        Host.Step();
        Near(new Vector3(100.2f, 1, 0), kept.transform.position);
        Assert.True(nearWall == null);
    }

    [Fact]
    public void NodesInsideAHidingZoneAreRemoved()
    {
        var zone = Make("Zone");
        zone.tag = "HiddingZone";
        Box(zone, new Vector3(4, 4, 4), true);
        AutoremovableNode inside = Node(new Vector3(1, 0, 0), null), outside = Node(new Vector3(10, 0, 0), null);
        Host.Step();
        Assert.True(inside == null);
        // A node outside the zone survives, but its collider is disabled.
        Assert.False(outside.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void H10_MaterialEditorCameraMotionAndPlant()
    {
        var editor = Add<MaterialEditor>("Editor");
        editor.cam = Make("Camera").AddComponent<Camera>();
        Material material = new Material(Shader.Find("Underwater"));
        editor.materials = new[] { material };
        foreach (var field in typeof(MaterialEditor).GetFields())
            if (typeof(Selectable).IsAssignableFrom(field.FieldType)) field.SetValue(editor, Make(field.Name).AddComponent(field.FieldType));
        Host.Step();
        // The first step writes a fog end of 15. Edits to the controls apply at once, without
        // another step, and reset brings back 15.
        Assert.Equal(15f, material.GetFloat("_FogEnd"));
        editor.fogEndInput.text = "20"; editor.fogColorASlider.value = 0f;
        Assert.Equal(20f, material.GetFloat("_FogEnd"));
        var red = new Color(0.30196f, 0.30196f * (1 - 0.9843137f), 0.30196f * (1 - 0.9843137f));
        Assert.True(red == material.GetColor("_FogColor0") && red == editor.cam.backgroundColor);
        editor.resetButton.onClick.Invoke();
        Assert.Equal(15f, material.GetFloat("_FogEnd"));

        var motion = Add<CameraMotion>("Motion", new Vector3(0, 1, 0));
        motion.target = Make("Target").transform;
        var animator = Add<Animator>("Plant");
        animator.gameObject.AddComponent<Plant>();
        Host.Run(1f);
        Near((motion.target.position - motion.transform.position).normalized, motion.transform.forward);
        float scale = animator.transform.localScale.x;
        Assert.InRange(scale, 0.75f, 1.25f);
        // Plant is expected to pick a scale from 0.75 to 1.25 and keep speed times scale between
        // 0.1 and 0.3.
        Assert.InRange(animator.speed * scale, 0.1f, 0.3f);
    }

    [Fact]
    public void H11_OneVRDeviceManagerEnablesVRAndFpsCounterShowsFps()
    {
        VRSettings.enabled = false;
        RegisterBuildList();
        var first = Add<VRDeviceManager>("VR");
        var second = Add<VRDeviceManager>("VR copy");
        var text = Add<Text>("Fps");
        text.gameObject.AddComponent<VRFPSCounter>();
        // Fixed frames of 1/30 s for two seconds should make the counter read exactly 30 fps.
        Host.Run(2f, 1f / 30f);
        Assert.True(second == null && VRSettings.enabled);
        Assert.Same(first, VRDeviceManager.Instance);
        Assert.Equal("30 fps", text.text);
        Host.SetKey(KeyCode.F, true);
        Host.Step(1f / 30f);
        Assert.False(text.enabled);
        // Loading the credits scene is expected to leave the first manager alive.
        SceneManager.LoadScene(Credits);
        Host.Step();
        Assert.True(first != null);
    }
}
