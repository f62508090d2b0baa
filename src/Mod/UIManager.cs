/*
 * A Unity component kept as a singleton that builds the mod's main menu UI by cloning objects the
 * game already created. The options panel is a copy of the game's options popup, stripped of its
 * OptionsPanel component and its content children, with ArchipelagoOptionsPanel added. The version
 * label takes the font of the game's version text, and the menu button is a copy of an existing
 * main menu button. OpenArchipelagoPanel needs CreateOptionsPanel and
 * CreateOrUpdateArchipelagoMenuButton to have run, since it uses the panel and the stored
 * mainMenuPanel. The class also runs the return-to-town sequence after an overworld death.
 */
using System.Collections;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MoonlighterAPMod.Mod;

class UIManager : MonoBehaviour
{
    /// <summary>
    /// The first Awake sets this, and later copies destroy themselves.
    /// </summary>
    internal static UIManager Instance;

    internal ArchipelagoOptionsPanel archipelagoOptionsPanel;
    internal ArchipelagoVersionLabel archipelagoVersionLabel;
    internal MainMenuButton archipelagoMenuButton;

    internal Font font;

    MainMenuPanel mainMenuPanel;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    internal void CreateOptionsPanel()
    {
        MoonlighterAPMod.APInfo("Creating AP options panel...");

        var popups = GameObject.Find("PopUps");
        // The game's options popup must already be instantiated under PopUps, or Find returns null
        // and reading gameObject throws.
        var prefabOptionsPanelGameObject = popups.transform.Find("PopUp - Options(Clone)").gameObject;
        var apOptionsPanelGameObject = Instantiate(prefabOptionsPanelGameObject, popups.transform);
        // The game's OptionsPanel component is removed so that only the added
        // ArchipelagoOptionsPanel drives the cloned popup.
        Destroy(apOptionsPanelGameObject.GetComponent<OptionsPanel>());
        
        var contentTransform = apOptionsPanelGameObject.transform.Find("Content");
        // The null-conditional skips children that are absent from the clone.
        Destroy(contentTransform.Find("Image - Base")?.gameObject);
        Destroy(contentTransform.Find("Image - Line")?.gameObject);
        Destroy(contentTransform.Find("Tabs")?.gameObject);
        Destroy(contentTransform.Find("Contents")?.gameObject);

        archipelagoOptionsPanel = apOptionsPanelGameObject.AddComponent<ArchipelagoOptionsPanel>();
    }

    internal void CreateOrUpdateVersionLabel(Transform parent)
    {
        MoonlighterAPMod.APInfo("Creating AP version label...");
        GameObject versionLabelGameObject = new GameObject("APVersionLabel");
        // Passing false keeps the label's local layout relative to the parent instead of its world
        // position.
        versionLabelGameObject.transform.SetParent(parent, false);
        archipelagoVersionLabel = versionLabelGameObject.AddComponent<ArchipelagoVersionLabel>();

        MoonlighterAPMod.APInfo("Finding and saving font...");
        var versionInfoLabelTransform = parent.Find("VersionInfoLabel");
        var text = versionInfoLabelTransform.gameObject.GetComponent<Text>();
        // The font is copied from the game's VersionInfoLabel, which must be a child of the same
        // parent.
        archipelagoVersionLabel.Font = text.font;
    }

    internal void CreateOrUpdateArchipelagoMenuButton(MainMenuPanel mainMenuPanel)
    {
        this.mainMenuPanel = mainMenuPanel;
        // Get vanilla buttons
        var continueButtonGameObject = mainMenuPanel.mainMenuButtons[2];
        var parent = mainMenuPanel.transform.Find("MainMenuButtons");

        // Create new button by copying
        GameObject apButtonGameObject = Instantiate(continueButtonGameObject, parent);
        archipelagoMenuButton = apButtonGameObject.AddComponent<MainMenuButton>();
        archipelagoMenuButton.SetName("Archipelago");
        archipelagoMenuButton.SetPrevious(continueButtonGameObject.GetComponent<Button>());
        archipelagoMenuButton.OnClick += OpenArchipelagoPanel;

        // Add to panel buttons
        mainMenuPanel.mainMenuButtons.Add(apButtonGameObject);
    }

    internal void OpenArchipelagoPanel()
    {
        // The panel is registered as the current popup before the panels are toggled.
        GUIManager.Instance.currentPopUp = archipelagoOptionsPanel;
        archipelagoOptionsPanel.Enable();
        mainMenuPanel.Disable();
    }

    internal void CloseArchipelagoPanel()
    {
        GUIManager.Instance.currentPopUp = null;
        archipelagoOptionsPanel.Disable();
    }
    
    /// <summary>
    /// Reflection reaches UnityEventBase's private m_PersistentCalls list and calls its public
    /// RemoveListener by index. If either lookup fails, the null-conditionals turn the call into a
    /// no-op.
    /// </summary>
    internal static void ClearPersistentEvents(UnityEventBase eventData)
    {
        // I don't know how but this clears all persistent events
        FieldInfo fieldInfo = typeof(UnityEventBase).GetField("m_PersistentCalls", BindingFlags.Instance | BindingFlags.NonPublic);
        var callsList = fieldInfo?.GetValue(eventData);
        MethodInfo removeMethod = callsList?.GetType().GetMethod("RemoveListener", BindingFlags.Instance | BindingFlags.Public);

        int count = eventData.GetPersistentEventCount();
        // Removing from the highest index down keeps the lower indices valid while entries are
        // removed.
        for (int i = count - 1; i >= 0; i--)
        {
            removeMethod?.Invoke(callsList, new object[] { i });
        }
    }

    internal void RunOverworldDeath()
    {
        StartCoroutine(OverworldDeathCoroutine());
    }

    IEnumerator OverworldDeathCoroutine()
    {
        // Realtime waits are not affected by Time.timeScale, so the delay holds even when the game
        // is paused or slowed.
        yield return new WaitForSecondsRealtime(2.5f);
        // The town load starts in the fade callback, after the 0.5 fade.
        GUIManager.Instance.FadeBoth(() =>
        {
            StartCoroutine(TownLoadCoroutine());
        }, null, 0.5f);
    }

    // Boilerplate returning to town. Copied from code
    IEnumerator TownLoadCoroutine()
    {
        GameManager gameManager = GameManager.Instance;
        HeroMerchant merchant = HeroMerchant.Instance;
        GUIManager.Instance.GoToDungeonLoadingPanel();
        yield return new WaitForSecondsRealtime(1);
        gameManager.DeleteAllDroppedItems();
        gameManager.DestroyAllDestroyableItems();
        // Items in the hero inventory that are not marked safe are removed before the town loads.
        merchant.heroMerchantInventory.RemoveAllNotSafeItems();
        merchant.heroMerchantInventory.ResetAffectedSlots();
        if (gameManager.IsTownSceneLoaded())
        {
            int sceneBuildIndex = SceneUtility.GetBuildIndexByScenePath("Scenes/Town");
            // An already loaded town scene is unloaded, and the unload is awaited, before
            // LoadTownScene loads it again.
            yield return SceneManager.UnloadSceneAsync(sceneBuildIndex);
        }
        HeroMerchant.Instance.heroMerchantStats.RecoverAllHealth();
        gameManager.LoadTownScene();
    }

}
