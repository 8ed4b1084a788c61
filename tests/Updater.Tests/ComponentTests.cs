using System;
using System.Collections.Generic;
using System.Linq;
using Launcher;
using LANNOLIX.Collections;
using LANNOLIX.Localization;
using LANNOLIX.Updater;
using LANNOLIX.Updater.Components;
using LANNOLIX.Updater.Components.ReleaseNotes;
using LANNOLIX.Updater.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// Counts both passes, so one full rebuild of a group adds 2.
    /// </summary>
    public class CountingLayoutGroup : LayoutGroup
    {
        public int Rebuilds;

        public override void SetLayoutHorizontal()
        {
            Rebuilds++;
        }

        public override void SetLayoutVertical()
        {
            Rebuilds++;
        }
    }

    public class ComponentTests : EngineTest
    {
        private static void Build(Action builder)
        {
            SceneManager.RegisterScene("Test", builder);
            SceneManager.LoadScene("Test");
        }

        private static RectTransform Rect(string name, Transform parent = null)
        {
            // The object is created with a RectTransform, so the cast holds. A null parent leaves
            // it at the root.
            RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent);
            return rect;
        }

        /// <summary>The Main scene, its updater failing at once.</summary>
        private static GameObject MainScene()
        {
            LANNOLIX.Updater.Updater.CreateInstance().Initialize(new ConfigurationData() { ManifestUrl = "http://127.0.0.1:1/", InstallPath = "unused" });
            GameObject canvas = null;
            Build(() => canvas = Scenes.Main());
            return canvas;
        }

        [Fact]
        public void MeterFillsAtItsRateDropsAtOnceAndShowsFailure()
        {
            // MoveNext runs the enumerator only up to its first yield.
            LocalizationManager.Instance.LoadLanguage(new LoadLanguageOptions() { resourcesPath = "Localization/" }, new LoadFontsOptions() { fontBundleNamesForFontIDs = new FontDict() }).MoveNext();
            MeterController meter = null;
            RectTransform fill = null;
            TMP_Text percentage = null;
            Build(() =>
            {
                RectTransform root = Rect("Meter");
                meter = root.gameObject.AddComponent<MeterController>();
                fill = Rect("Fill", root);
                percentage = Rect("Percentage", root).gameObject.AddComponent<TMP_Text>();
                Scenes.Set(meter, "animator", root.gameObject.AddComponent<Animator>());
                Scenes.Set(meter, "sliderTransform", fill);
                Scenes.Set(meter, "progressLocText", percentage.gameObject.AddComponent<LocText>());
            });
            // Let the meter settle at 0.2 before measuring the rise.
            meter.SetFillAmount(0.2f);
            Assert.True(StepUntil(() => !meter.IsAnimating, 0.05f));

            meter.SetFillAmount(0.7f);
            // From 0.2 toward 0.7, one 0.05 s frame moves it to 0.4. That is 0.2 per 0.05 s, or 4
            // per second.
            StepFrames(1, 0.05f);
            Assert.Equal(0.4f, fill.anchorMax.x, 4);
            Assert.True(meter.IsAnimating);
            // Two more frames would pass 0.8, so the fill stops at the target of 0.7 and the
            // animation ends.
            StepFrames(2, 0.05f);
            Assert.Equal(0.7f, fill.anchorMax.x, 4);
            Assert.False(meter.IsAnimating);
            Assert.Equal("70.0%", percentage.text);

            // A lower value drops at once, with no frame stepped.
            meter.SetFillAmount(0.3f);
            Assert.Equal(0.3f, fill.anchorMax.x, 4);
            Assert.Equal("30.0%", percentage.text);

            meter.SetState(MeterController.MeterState.Fail);
            // Fail shows as the animator's State integer -1.
            Assert.Equal(-1, meter.GetComponent<Animator>().GetInteger("State"));
        }

        [Fact]
        public void ReleaseNotesViewBuildsOnceAndTogglesThePanel()
        {
            GameObject canvas = MainScene();
            ReleaseNotesView view = Find<ReleaseNotesView>(canvas, "ReleaseNotesView");
            Button button = Find<Button>(canvas, "ReleaseNotes");
            CanvasGroup notes = Find<CanvasGroup>(canvas, "Content");
            // The button stays disabled until notes arrive.
            Assert.False(button.interactable);

            view.Initialize(new ReleaseNotes()
            {
                Version = "1.2.0",
                Date = "2026-12-01",
                Notes = new List<ReleaseNotes.NotesSection>()
                {
                    new ReleaseNotes.NotesSection() { Header = "New", LineItems = new List<string>() { "A level", "Speed" } },
                    new ReleaseNotes.NotesSection() { Header = "Fixed", LineItems = new List<string>() { "A crash" } },
                },
                SupportInfo = "Ask us",
            });
            // A second Initialize is ignored: the assertions below still see the first notes.
            view.Initialize(new ReleaseNotes() { Version = "9", Notes = new List<ReleaseNotes.NotesSection>() });

            Assert.Equal("1.2.0", Find<TMP_Text>(canvas, "Version").text);
            Assert.Equal("2026-12-01", Find<TMP_Text>(canvas, "Date").text);
            Transform[] content = notes.transform.Cast<Transform>().ToArray();
            // Sections keep their order, and the support info comes after them.
            Assert.Equal(new[] { "NotesSection(Clone)", "NotesSection(Clone)", "SupportInfo(Clone)" }, content.Select(t => t.name));
            // The header is the section's own child; each line item is a clone.
            Assert.Equal(new[] { "Header", "LineItem(Clone)", "LineItem(Clone)" }, content[0].Cast<Transform>().Select(t => t.name));
            Assert.Equal(new[] { "Fixed", "A crash" }, content[1].gameObject.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text));
            Assert.Equal("Ask us", content[2].GetComponent<TMP_Text>().text);
            Assert.True(button.interactable);

            view.ReleaseButtonClicked();
            StepFrames(2, 0.05f);
            // This click lands while the panel is still fading in. The panel still ends fully
            // shown, so this click does not turn it back.
            view.ReleaseButtonClicked();
            StepFrames(30, 0.05f);
            Assert.Equal(1f, notes.alpha);
            Assert.True(notes.blocksRaycasts);

            view.ReleaseButtonClicked();
            StepFrames(30, 0.05f);
            Assert.Equal(0f, notes.alpha);
            Assert.False(notes.blocksRaycasts);
        }

        [Fact]
        public void MainSceneShowsTheAppVersionAndTheLanguagesLogo()
        {
            GameObject canvas = MainScene();
            StepFrames(1);

            Assert.Equal(Application.version, Find<TMP_Text>(canvas, "AppVersion").text);
            Sprite logo = Find<Image>(canvas, "Logo").sprite;
            Assert.Equal((64f, 32f), (logo.rect.width, logo.rect.height));
        }

        [Fact]
        public void MarketingArtFadesInAndCycles()
        {
            GameObject canvas = MainScene();
            MarketingArtView view = Find<MarketingArtView>(canvas, "MarketingArt");
            Texture first = new Texture2D(2, 2);
            Texture second = new Texture2D(4, 4);
            Assert.False(view.IsShowingArt);

            view.AddMarketingArt(first);
            view.AddMarketingArt(second);
            view.ShowArt();

            Assert.True(view.IsShowingArt);
            Assert.Same(first, view.GetComponent<RawImage>().texture);
            // ShowArt starts the first texture at alpha 0 and fades it in.
            Assert.Equal(0f, view.GetComponent<CanvasGroup>().alpha);
            Assert.True(StepUntil(() => view.GetComponent<CanvasGroup>().alpha == 1f));
            // Advancing returns the new index and wraps after the last: 1, then 0.
            Assert.Equal(1, view.AdvanceMarketingArt());
            Assert.Equal(0, view.AdvanceMarketingArt());
            Assert.Same(first, view.GetComponent<RawImage>().texture);
        }

        [Fact]
        public void ScrollBarWidensOnHoverAndShrinksBack()
        {
            EnhancedScrollBar bar = null;
            RectTransform area = null;
            Build(() =>
            {
                RectTransform root = Rect("ScrollBar");
                bar = root.gameObject.AddComponent<EnhancedScrollBar>();
                area = Rect("SlidingArea", root);
                area.anchorMin = new Vector2(0f, 0f);
                area.anchorMax = new Vector2(1f, 1f);
                area.sizeDelta = new Vector2(-20f, -20f);
                Scenes.Set(bar, "slidingArea", area);
                Scenes.Set(bar, "raycastTarget", Rect("Target", root).gameObject.AddComponent<InvisibleUIRaycastTarget>());
            });
            StepFrames(1);
            // At rest the sliding area starts at the middle, 0.5.
            Assert.Equal(0.5f, area.anchorMin.x);

            bar.OnPointerEnter(new PointerEventData());
            // Hovering does not widen the bar in the same frame; the widening runs over later
            // frames.
            Assert.Equal(0.5f, area.anchorMin.x);
            StepFrames(1, 0.1f);
            Assert.InRange(area.anchorMin.x, 0.01f, 0.49f);
            StepFrames(10, 0.1f);
            // Fully widened, the area starts at 0.
            Assert.Equal(0f, area.anchorMin.x);

            bar.OnPointerExit(new PointerEventData());
            StepFrames(3);
            Assert.Equal(0.5f, area.anchorMin.x);

            bar.OnPointerEnter(new PointerEventData());
            StepFrames(10, 0.1f);
            // Leaving while dragging keeps the bar wide. Only the pointer-up shrinks it back.
            bar.OnPointerExit(new PointerEventData() { dragging = true });
            StepFrames(3);
            Assert.Equal(0f, area.anchorMin.x);
            bar.OnPointerUp(new PointerEventData());
            StepFrames(3);
            Assert.Equal(0.5f, area.anchorMin.x);
        }

        [Fact]
        public void InvisibleRaycastTargetDrawsNothing()
        {
            Image image = null;
            InvisibleUIRaycastTarget target = null;
            Build(() =>
            {
                image = Rect("Image").gameObject.AddComponent<Image>();
                target = Rect("Target").gameObject.AddComponent<InvisibleUIRaycastTarget>();
            });
            StepFrames(1);
            // SetAlpha dirties the target, so the next frame rebuilds its mesh.
            target.SetAlpha(0.5f);
            StepFrames(1);

            // The image gets its four-corner quad; the target emits no vertex even after a
            // rebuild.
            Assert.Equal(4, image.meshVertexCount);
            Assert.Equal(0, target.meshVertexCount);
        }

        [Fact]
        public void DimensionMatchFollowsTheResizedRectOnItsMatchedAxes()
        {
            RectTransform driving = null;
            RectTransform matched = null;
            Build(() =>
            {
                driving = Rect("Driving");
                matched = Rect("Matched");
                CenterPivotDimensionMatch match = matched.gameObject.AddComponent<CenterPivotDimensionMatch>();
                Scenes.Set(match, "MatchHeight", false);
                driving.gameObject.AddComponent<RectResizeEventTrigger>().OnRectTransformSizeChanged.AddListener(match.MatchSize);
            });

            // The resize event fires on the sizeDelta assignment, with no frame stepped.
            driving.sizeDelta = new Vector2(300f, 50f);

            // Only the width is matched, so the height keeps its starting 100.
            Assert.Equal(300f, matched.sizeDelta.x);
            Assert.Equal(100f, matched.sizeDelta.y);
        }

        [Fact]
        public void ForceRebuildUsesTheAlternateRootElseTheGroup()
        {
            ForceRebuildLayoutGroup rebuilder = null;
            CountingLayoutGroup group = null;
            CountingLayoutGroup alternate = null;
            Build(() =>
            {
                group = Rect("Group").gameObject.AddComponent<CountingLayoutGroup>();
                alternate = Rect("Alternate").gameObject.AddComponent<CountingLayoutGroup>();
                rebuilder = group.gameObject.AddComponent<ForceRebuildLayoutGroup>();
                Scenes.Set(rebuilder, "layoutGroup", group);
                Scenes.Set(rebuilder, "alternateLayoutRoot", alternate.transform);
            });

            rebuilder.ForceRebuild();
            // With an alternate root set, only that root is rebuilt: two passes there, none on the
            // group.
            Assert.Equal((0, 2), (group.Rebuilds, alternate.Rebuilds));

            // With no alternate root, the rebuild falls back to the group.
            Scenes.Set(rebuilder, "alternateLayoutRoot", null);
            rebuilder.ForceRebuild();
            Assert.Equal((2, 2), (group.Rebuilds, alternate.Rebuilds));
        }

        [Fact]
        public void RectTransformExtensionsMapScreenPointsAndFade()
        {
            RectTransform canvas = Rect("Canvas");
            canvas.gameObject.AddComponent<Canvas>();
            canvas.sizeDelta = new Vector2(800f, 600f);
            canvas.anchoredPosition = new Vector2(400f, 300f);
            RectTransform child = Rect("Child", canvas);
            child.anchoredPosition = new Vector2(50f, -20f);

            // The canvas's anchored (400, 300) plus the child's (50, -20) puts the pivot at (450,
            // 280).
            Vector2 pivot = child.GetPivotInScreenSpace(null);
            Assert.Equal((450f, 280f), (pivot.x, pivot.y));
            // Setting a screen position must read back unchanged through GetPivotInScreenSpace.
            child.SetAnchoredPositionInScreenSpaceCoordinates(new Vector2(500f, 100f));
            pivot = child.GetPivotInScreenSpace(null);
            Assert.Equal((500f, 100f), (pivot.x, pivot.y));

            CanvasGroup group = child.gameObject.AddComponent<CanvasGroup>();
            bool completed = false;
            // Fades to 0.25 over 0.2 s, then runs the callback.
            group.CrossFadeAlpha(0.25f, 0.2f, () => completed = true);
            Assert.True(StepUntil(() => completed));
            Assert.Equal(0.25f, group.alpha);

            // x: (25 - 10) / 10 = 1.5. y: (-5 - 0) / 10 = -0.5. Neither is clamped to 0..1.
            Vector2 normalized = new UnityEngine.Rect(10f, 0f, 10f, 10f).PointToNormalizedUnclamped(new Vector2(25f, -5f));
            Assert.Equal((1.5f, -0.5f), (normalized.x, normalized.y));
        }

        [Fact]
        public void LannoLixExtensionsActOnObjectsTimeClipboardSpritesAndScrolls()
        {
            GameObject root = new GameObject("Root");
            GameObject inactive = new GameObject("Inactive");
            inactive.transform.SetParent(root.transform);
            inactive.SetActive(false);
            // The layer reaches inactive children too.
            root.SetLayerRecursively(5);
            Assert.Equal(5, inactive.layer);
            root.SetLayerOnAll(7);
            Assert.Equal((7, 7), (root.layer, inactive.layer));

            Host host = root.AddComponent<Host>();
            GameObject doomed = new GameObject("Doomed");
            host.StartCoroutine(doomed.KillSelf(1f));
            // After 0.8 s the object is still alive. One more frame reaches 1.2 s, past its 1 s
            // delay.
            StepFrames(2, 0.4f);
            Assert.True(doomed);
            StepFrames(1, 0.4f);
            Assert.False(doomed);

            // Only the time of day is replaced; the date and the Kind stay.
            DateTime changed = new DateTime(2026, 12, 14, 5, 6, 7, DateTimeKind.Utc).ChangeTime(23, 1, 2, 3);
            Assert.Equal(new DateTime(2026, 12, 14, 23, 1, 2, 3, DateTimeKind.Utc), changed);
            Assert.Equal(DateTimeKind.Utc, changed.Kind);

            "copied".CopyToClipboard();
            Assert.Equal("copied", GUIUtility.systemCopyBuffer);

            SpriteRenderer sprite = root.AddComponent<SpriteRenderer>();
            // With no pixels-per-unit given, it equals the texture width, 512.
            sprite.CreateSprite(new Texture2D(512, 256));
            Assert.Equal(512f, sprite.sprite.pixelsPerUnit);
            sprite.CreateSprite(new Texture2D(512, 256), 100);
            Assert.Equal(100f, sprite.sprite.pixelsPerUnit);

            RectTransform view = Rect("View");
            ScrollRect scroller = view.gameObject.AddComponent<ScrollRect>();
            scroller.content = Rect("Content", view);
            scroller.horizontal = false;
            RectTransform target = Rect("Target", scroller.content);
            target.anchoredPosition = new Vector2(30f, -80f);
            target.sizeDelta = new Vector2(100f, 40f);
            // Horizontal scrolling is off, so x stays 0. From the target's y of -80, height 40 and
            // padding 10, the content lands at y 50.
            scroller.SnapScrollToElement(target, 10f, host);
            Assert.Equal((0f, 50f), (scroller.content.anchoredPosition.x, scroller.content.anchoredPosition.y));
            // During the snap the movement is unrestricted. The host's coroutine restores Elastic
            // one frame later.
            Assert.Equal(ScrollRect.MovementType.Unrestricted, scroller.movementType);
            StepFrames(1);
            Assert.Equal(ScrollRect.MovementType.Elastic, scroller.movementType);
        }
    }
}
