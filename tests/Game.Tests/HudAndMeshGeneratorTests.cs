/*
 * Tests the spaceship HUD intro animation and the ring mesh builder. The HUD test builds five
 * panels with Panel and runs one frame so the controller can hide and offset them, then checks a
 * sample of those offsets. It then starts the animation, runs 300 frames and uses AssertAtRest to
 * confirm every element is back at the pose Panel gave it. The mesh test calls
 * MeshGenerator.CreateRing in flat and crossed mode and checks counts, positions, uvs and normals
 * against worked numbers.
 */
using System.Linq;
using Galtenor.Metagames.Spaceship.GuiAnim;
using Galtenor.Tools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HudAndMeshGeneratorTests
    {
        // Each Component field of the panel gets its own UI object at a rest pose of its own, with a
        // CanvasGroup and a renderer, as the HUD prefab has them.
        private static T Panel<T>(int seed) where T : MonoBehaviour
        {
            var panel = new GameObject(typeof(T).Name).AddComponent<T>();
            // Only public fields whose type is a Component get a child. The seed goes up by one
            // per field, so each child in a panel has its own pose: seed 40 gives (40, 80, 120),
            // then (41, 82, 123).
            foreach (var field in typeof(T).GetFields().Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
            {
                var go = new GameObject(field.Name);
                go.AddComponent<RectTransform>();
                go.transform.SetParent(panel.transform);
                go.transform.localPosition = new Vector3(seed, 2f * seed, 3f * seed);
                // CursorAnim children keep identity rotation, and AssertAtRest mirrors this;
                // children of other panels get a roll of 10 degrees per seed.
                go.transform.localRotation = typeof(T) == typeof(CursorAnim) ? Quaternion.identity : Quaternion.Euler(0f, 0f, 10f * seed);
                go.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                go.AddComponent<CanvasGroup>();
                go.AddComponent<MeshRenderer>();
                // Image fields receive an Image on the child; every other Component field receives
                // the child's Transform, which is a RectTransform here.
                field.SetValue(panel, field.FieldType == typeof(Image) ? (object)go.AddComponent<Image>() : go.transform);
                seed++;
            }
            return panel;
        }

        private static void AssertAtRest(MonoBehaviour panel, int seed)
        {
            // The seed goes up once per CanvasGroup child, so this relies on children coming back
            // in the order Panel created them. Only children carry a CanvasGroup, so the panel
            // object itself is never checked.
            foreach (Transform t in panel.GetComponentsInChildren<CanvasGroup>().Select(g => g.transform))
            {
                Assert.True(Vector3.Distance(new Vector3(seed, 2f * seed, 3f * seed), t.localPosition) < 1e-3f, t.name);
                Quaternion rest = panel is CursorAnim ? Quaternion.identity : Quaternion.Euler(0f, 0f, 10f * seed);
                // Rotations are compared by where they send the up and forward axes rather than by
                // quaternion components, because q and -q are the same rotation; two axes fix the
                // whole orientation.
                Assert.True(Vector3.Distance(rest * Vector3.up, t.localRotation * Vector3.up) < 1e-3f, t.name);
                Assert.True(Vector3.Distance(rest * Vector3.forward, t.localRotation * Vector3.forward) < 1e-3f, t.name);
                Assert.True(Vector3.Distance(new Vector3(1.5f, 1.5f, 1.5f), t.localScale) < 1e-3f, t.name);
                Assert.Equal(1f, t.GetComponent<CanvasGroup>().alpha, 3);
                seed++;
            }
        }

        [Fact]
        public void SpaceshipHudIntroHidesThePanelsThenBringsThemBackToRest()
        {
            Host.Reset();
            var controller = new GameObject("hud").AddComponent<AnimController>();
            controller.panelArmor = Panel<PanelUser>(1);
            controller.panelShield = Panel<PanelUser>(10);
            controller.panelTop = Panel<PanelTop>(20);
            controller.panelWeapon = Panel<PanelWeapon>(40);
            controller.cursorAnim = Panel<CursorAnim>(50);
            // One frame lets the controller's Start run only after all five panel fields are
            // assigned.
            Host.RunFrame();

            // Start snapshots the rest poses, then hides and offsets every element.
            Assert.Equal(-65f, controller.panelWeapon.weaponLeft.localPosition.x, 3);
            Assert.Equal(65f, controller.panelWeapon.weaponRight.localPosition.x, 3);
            Assert.Equal(0.005f, controller.panelTop.textScore.localScale.y, 4);
            Assert.Equal(90f, controller.panelArmor.self.localEulerAngles.x, 2);
            Assert.Equal(270f, controller.cursorAnim.cursorShape.localEulerAngles.z, 2);
            Assert.Equal(0f, controller.panelShield.barLine.fillAmount);
            Assert.Equal(0f, controller.panelTop.textWave.GetComponent<CanvasGroup>().alpha);

            controller.StartAnim();
            // 300 frames is the budget the test gives the intro. After it, every element must be
            // at rest with full alpha, and the bar fill and cursor material alpha must be back at
            // 1.
            Host.RunFrames(300);

            AssertAtRest(controller.panelArmor, 1);
            AssertAtRest(controller.panelShield, 10);
            AssertAtRest(controller.panelTop, 20);
            AssertAtRest(controller.panelWeapon, 40);
            AssertAtRest(controller.cursorAnim, 50);
            Assert.Equal(1f, controller.panelArmor.barLine.fillAmount, 3);
            Assert.Equal(1f, controller.cursorAnim.cursorShape.GetComponent<Renderer>().material.color.a, 3);
        }

        [Fact]
        public void MeshGeneratorBuildsFlatAndCrossedRings()
        {
            Mesh flat = MeshGenerator.CreateRing(2f, false, 0.5f, 4);
            // Five columns of an inner and an outer vertex; the last column closes the ring at u = 1.
            Assert.Equal(10, flat.vertices.Length);
            Assert.Equal(10, flat.normals.Length);
            Assert.Equal(10, flat.uv.Length);
            // The inner radius is 2 - 0.5 / 2 = 1.75 and the outer radius is 2 + 0.25 = 2.25.
            // Column 0 starts on negative x, and column 1 lies a quarter turn away on positive y.
            Assert.True(Vector3.Distance(new Vector3(-1.75f, 0f, 0f), flat.vertices[0]) < 1e-4f);
            Assert.True(Vector3.Distance(new Vector3(-2.25f, 0f, 0f), flat.vertices[1]) < 1e-4f);
            Assert.True(Vector3.Distance(new Vector3(0f, 1.75f, 0f), flat.vertices[2]) < 1e-4f);
            Assert.True(Vector3.Distance(flat.vertices[0], flat.vertices[8]) < 1e-4f);
            // The outer vertex of the last column takes uv (1, 1), so u reaches 1 where the ring
            // closes.
            Assert.Equal(new Vector2(1f, 1f), flat.uv[9]);
            Assert.All(flat.normals, n => Assert.Equal(new Vector3(0f, 0f, -1f), n));

            Mesh crossed = MeshGenerator.CreateRing(2f, true, 0.5f, 4);
            // Crossed mode adds a second set of ten vertices, so the second strip starts at index
            // 10.
            Assert.Equal(20, crossed.vertices.Length);
            Assert.Equal(20, crossed.uv.Length);
            // The second strip stands across the plane at the centre radius, its normals outward.
            Assert.True(Vector3.Distance(new Vector3(-2f, 0f, -0.5f), crossed.vertices[10]) < 1e-4f);
            Assert.True(Vector3.Distance(new Vector3(-2f, 0f, 0.5f), crossed.vertices[11]) < 1e-4f);
            Assert.True(Vector3.Distance(new Vector3(-1f, 0f, 0f), crossed.normals[10]) < 1e-4f);
        }
    }
}
