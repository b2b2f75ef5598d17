/*
 * Builds a menu at run time from prefab references and then acts as a name-keyed registry for its
 * panels. Initialize must run first. It swaps each prefab reference in panelsInMenu for a live
 * instance loaded from Resources, and expands each tutorial prefab into all of its child panels.
 * It also re-points mainPanel and mainHUD at the instances with matching names, and it ends with
 * everything except tutorial panels hidden. After that, Show, Hide and the main panel and HUD
 * swaps find panels by comparing names against panelsInMenu, and Exit hides and exits every panel
 * before destroying the menu.
 */
using UnityEngine;
using System.Collections.Generic;
using Utilities;

public class Menu : MonoBehaviour
{
    #region Enums
    /// <summary>
    /// Each value is pinned to a fixed integer, and None is 0, so it is also the value of an unset
    /// field.
    /// </summary>
    public enum MenuNames
    {
        None = 0,
        GameTitle = 1,
        HeroMenu = 2,
        MetaMap = 3,
        MultiplayerMap = 4,
        DungeonEditor = 5,
        GameRound = 6,
        Tutorial = 7
    }

    #endregion

    #region Members

    /// <summary>
    /// mainPanel and mainHUD start as prefab references; only their names matter until Initialize
    /// matches them to live instances.
    /// </summary>
    public Panel mainPanel;
    public Panel mainHUD;
    /// <summary>
    /// Holds prefab references until Initialize, then the full list of live panels, including those
    /// pulled out of tutorial prefabs, with null slots dropped.
    /// </summary>
    public Panel[] panelsInMenu;
    public GameObject[] panelsInMenuWithTutorials;
    /// <summary>
    /// A panel's Resources path is this folder, a slash and the prefab's name, so folder Menus and
    /// panel Shop load Menus/Shop.
    /// </summary>
    public string rootFolder;
    public string rootFolderWithTutorials;
    public Menu.MenuNames thisMenu;

    /// <summary>
    /// Set by Initialize from its argument or through the property, recording which menu was left
    /// to reach this one.
    /// </summary>
    private MenuNames menuTransitioningFrom;
    public MenuNames MenuTransitioningFrom
    {
        get { return menuTransitioningFrom; }
        set { menuTransitioningFrom = value; }
    }
    #endregion

    #region Methods

    #region Initialize

    /// <summary>
    /// Loads in all the panels and HUDs associated with this menu
    /// </summary>
    public virtual void Initialize(MenuNames pMenuTransitioningFrom)
    {
        menuTransitioningFrom = pMenuTransitioningFrom;

        List<Panel> lPanels = new List<Panel>();
        //load panels with no tutorials
        for (int i = 0; i < panelsInMenu.Length; ++i)
        {

            if (panelsInMenu[i] != null)
            {
                // The inspector entry is only used for its name; the panel actually used is a
                // fresh instance from Resources, which replaces the entry in place.
                GameObject lPanelObject = Instantiate(Resources.Load(rootFolder + "/" + panelsInMenu[i].gameObject.name)) as GameObject;
                Panel lPanel = lPanelObject.GetComponent<Panel>();
                // Instantiate appends (Clone) to the object name, and restoring the prefab's name
                // is what lets Show and Hide find it by name.
                lPanel.name = panelsInMenu[i].name;
                panelsInMenu[i] = lPanel;

                // Name matching moves mainPanel or mainHUD onto the instance; a panel can become
                // only one of the two, checked in that order.
                if (mainPanel != null && lPanel.name == mainPanel.name)
                    mainPanel = lPanel;
                else if (mainHUD != null && lPanel.name == mainHUD.name)
                    mainHUD = lPanel;

                lPanelObject.name = panelsInMenu[i].name;
                lPanelObject.transform.SetParent(this.transform);
                lPanelObject.transform.localPosition = Vector3.zero;
                lPanelObject.transform.localScale = Vector3.one;
                // The panel initializes only after it has been parented and placed under this
                // menu.
                lPanel.Initialize();
                lPanels.Add(lPanel);
            }
        }

        //load panels with tutorials
        for (int i = 0; i < panelsInMenuWithTutorials.Length; ++i)
        {
            if (panelsInMenuWithTutorials[i] != null)
            {
                GameObject lPanelWithTutObject = Instantiate(Resources.Load(rootFolderWithTutorials + "/" + panelsInMenuWithTutorials[i].name)) as GameObject;
                // One tutorial prefab can hold several panels, and every Panel found in its
                // children becomes a separate entry.
                Panel[] lPanelList = lPanelWithTutObject.GetComponentsInChildren<Panel>();
                foreach(Panel lPanel in lPanelList)
                {
                    if (mainPanel != null && lPanel.name == mainPanel.name)
                        mainPanel = lPanel;
                    else if (mainHUD != null && lPanel.name == mainHUD.name)
                        mainHUD = lPanel;

                    // Tutorial panels are also registered with TutorialManager, and HideAll skips
                    // them.
                    if(lPanel is TutorialPanel)
                    {
                        TutorialManager.Instance.AddTutorialPanel(lPanel as TutorialPanel);
                    }
                    lPanels.Add(lPanel);
                }
                    // The whole prefab root is parented, and its panels are initialized only after
                    // that, once all of them have been collected.
                    lPanelWithTutObject.transform.SetParent(this.transform);
                    lPanelWithTutObject.transform.localPosition = Vector3.zero;
                    lPanelWithTutObject.transform.localScale = Vector3.one;
                    foreach (Panel lPanel in lPanelList)
                    {
                        lPanel.Initialize();
                    }
            }
        }


        // Rebuilding the array drops null slots and places the tutorial panels after the plain
        // ones, in load order.
        panelsInMenu = new Panel[lPanels.Count];
        for (int i = 0; i < lPanels.Count; ++i)
            panelsInMenu[i] = lPanels[i];

        // Everything except tutorial panels starts hidden, at once rather than animated.
        HideAll(true);
    }

    #endregion

    #region MenuManagement

    /// <summary>
    /// Show a panel within this menu
    /// </summary>
    /// <param name="pPanelName">Panel name to show</param>
    public virtual Panel Show(string pPanelName, bool pImmediate)
    {
        bool lIsExistingPanel = false;
        int lScreenLayer = 0;
        
        // Linear search by name; the first match is shown on screen layer 0 and returned. An
        // unknown name logs an error and returns null, so callers must check the result.
        for (int i = 0; i < panelsInMenu.Length; ++i)
        {
            if (panelsInMenu[i].name == pPanelName)
            {
                //found it
                lIsExistingPanel = true;

                panelsInMenu[i].Show(pImmediate, lScreenLayer);

                return panelsInMenu[i];

            }
        }

        if (!lIsExistingPanel)
        {
            Debug.LogError("The menu with name " + pPanelName + " does not exist in " + name + ", add it to the menu prefab for future uses");
        }

        return null;

    }

    /// <summary>
    /// Shows all the panels in this menu
    /// </summary>
    /// <param name="pImmediate"></param>
    public virtual void ShowAll(bool pImmediate)
    {
        for (int i = 0; i < panelsInMenu.Length; ++i)
        {
            // Goes through the name lookup for each panel, so each call searches the array again.
            Show(panelsInMenu[i].name, pImmediate);
        }
    }

    /// <summary>
    /// Changes the main panel of this menu
    /// </summary>
    /// <param name="pPanelName">Panel name to show</param>
    /// <param name="pImmediate"></param>
    public virtual void ChangeMainPanel(string pPanelName, bool pImmediate)
    {
        for (int i = 0; i < panelsInMenu.Length; ++i)
        {
            // mainPanel must already be set, since its name is read to hide it. A name that
            // matches nothing changes nothing and logs nothing.
            if (panelsInMenu[i].name == pPanelName)
            {
                Hide(mainPanel.name, pImmediate);
                mainPanel = panelsInMenu[i];
                Show(mainPanel.name, pImmediate);
            }
        }
    }

    /// <summary>
    /// Changse main HUD of this menu
    /// </summary>
    /// <param name="pPanelName">Panel name to show</param>
    /// <param name="pImmediate"></param>
    public virtual void ChangeMainHUD(string pPanelName, bool pImmediate)
    {
        for (int i = 0; i < panelsInMenu.Length; ++i)
        {
            if (panelsInMenu[i].name == pPanelName)
            {
                // Unlike mainPanel, a missing HUD is allowed, and the swap then only shows the new
                // one.
                if (mainHUD != null)
                {
                    // The old HUD is hidden and the new one shown immediately, whatever pImmediate
                    // says.
                    Hide(mainHUD.name, true);
                }

                mainHUD = panelsInMenu[i];
                Show(mainHUD.name, true);
            }
        }
    }

    /// <summary>
    /// Hides a panel in this menu
    /// </summary>
    /// <param name="pPanelName">Panel name to hide</param>
    public virtual void Hide(string pPanelName, bool pImmediate)
    {
        bool lIsExistingPanel = false;
        // Every panel with the name is hidden, not just the first, and a warning rather than an
        // error is logged when none match.
        for (int i = 0; i < panelsInMenu.Length; ++i)
        {
            if (panelsInMenu[i].name == pPanelName)
            {
                //found it
                lIsExistingPanel = true;

                if (panelsInMenu[i] != null)
                {
                    panelsInMenu[i].Hide(pImmediate);
                }

            }
        }

        if (!lIsExistingPanel)
        {
            Debug.LogWarning("The menu with name " + pPanelName + " does not exist in this menu, add it to the menu prefab for future uses");
        }
    }

    /// <summary>
    /// Hides all the panels in this menu
    /// </summary>
    public virtual void HideAll(bool pImmediate)
    {
        for (int i = 0; i < panelsInMenu.Length; ++i)
        {
            // Tutorial panels keep whatever visibility they had.
            if (!(panelsInMenu[i] is TutorialPanel))
            {
                Hide(panelsInMenu[i].name, pImmediate);
            }
        }
    }

    /// <summary>
    /// Called when exiting this menu
    /// </summary>
    public virtual void Exit()
    {
        for (int i = 0; i < panelsInMenu.Length; ++i)
        {
            // Each panel is hidden at once and told to exit before this object, which parents all
            // loaded panels, is destroyed; Unity is then asked to release assets nothing
            // references anymore.
            panelsInMenu[i].Hide(true);
            panelsInMenu[i].Exit();
        }

        Destroy(this.gameObject);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Denies touch and click events during a menu transition
    /// </summary>
    public virtual void PreventInteractivity()
    {
        for (int i = 0; i < panelsInMenu.Length; ++i)
        {
            // Each panel blocks its own input.
            panelsInMenu[i].PreventInteractivity();
        }
    }
    #endregion

    #endregion
}
