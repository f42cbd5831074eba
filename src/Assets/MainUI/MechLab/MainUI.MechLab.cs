/*
 * Runs the mech lab's variant handling. It loads stock and user variant files into a static
 * per-chassis cache, lists them as buttons, clones and saves new variants as JSON, and swaps the
 * layout diagram, armor panel, lance icons and rotating 3D model when the user picks another
 * variant or lance slot. Leaving a modified variant goes through a discard dialog, which reloads
 * the saved file before the switch runs. Lance icon rebuilds wait until the end of the frame,
 * behind a flag. Update drives panel visibility, the model spin and the Escape key every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

public partial class MainUI : MonoBehaviour
{

    public partial class MechLab
    {

        #region close
        
        
        /// <summary>
        /// Tears the lab down. CloseDelegate is invoked after Destroy is requested, which in Unity
        /// takes effect later in the frame, so listeners still see the lab's objects. Clearing
        /// mainUI.mechLab afterwards lets the owner know no lab is open.
        /// </summary>
        internal void CloseLab()
        {
            Destroy(main.gameObject);
            if (CloseDelegate != null)
                CloseDelegate.Invoke();
            mainUI.mechLab = null;
            
        }
        #endregion
        #region mechmodel

        /// <summary>
        /// Shows the 3D model for a chassis, reusing one cached model per chassis in mechVisuals.
        /// The outgoing model's rotation is carried over, so switching chassis keeps the current
        /// viewing angle.
        /// </summary>
        private void MechVisualUpdate(Mech.Chassis chas, bool forceReload = false)
        {
            // Identity is the fallback when no model has been shown yet.
            Quaternion rot = Quaternion.identity;
            if (mechVisual != null)
            {
                rot = mechVisual.transform.rotation;
                // The old model is only hidden, not destroyed, so it stays in the cache for later
                // reuse.
                mechVisual.SetActive(false);
            }
            // A forced reload discards the cached model so it is rebuilt below with the current
            // skin. Callers pass true when the skin changed.
            if (forceReload)
                if (mechVisuals.TryGetValue(chas, out mechVisual))
                {
                    Destroy(mechVisual);
                    mechVisuals.Remove(chas);
                }
            // On a cache miss, the model is built from the diagram's current variant skin and
            // stored under this chassis.
            if (!mechVisuals.TryGetValue(chas, out mechVisual))
            {
                mechVisual = Mech.MechModel(chas, diagram.variant.skin);
                mechVisuals.Add(chas, mechVisual);
            }
            mechVisual.SetActive(true);
            // The model is parented to the pose stage and placed at its origin, and the saved
            // rotation is then restored in world space.
            mechVisual.transform.SetParent(mechPoseStage.transform);
            mechVisual.transform.localPosition = Vector3.zero;
            mechVisual.transform.rotation = rot;
        }
        #endregion
        #region UISounds
        public void Sound_Select()
        {
            UISoundPlayback(UIaudio, mechlab_select.clip);
        }
        public void Sound_Rollover()
        {
            UISoundPlayback(UIaudio, mechlab_rollover.clip);
        }
        public void Sound_Move()
        {
            UISoundPlayback(UIaudio, mechlab_move.clip);
        }
        /// <summary>
        /// Plays the tick only when the UI audio source is silent, so a burst of rollovers does not
        /// restart the clip every frame.
        /// </summary>
        public void Sound_RolloverTick()
        {
            if (!UIaudio.isPlaying)
                UISoundPlayback(UIaudio, mechlab_rolloverTick.clip);
        }
        #endregion

        #region References

        /// <summary>
        /// Puts a name field at the top of the variant list for cloning the diagram's current
        /// variant. Nothing happens if there is no diagram or variant.
        /// </summary>
        private void CloneAction(MainUI.MechlabLayoutDiagram diagram, ScrollRect variantsList, UnityAction onEndNamingAction = null)
        {
            if (diagram == null) return;
            if (diagram.variant == null) return;
            InputField iField = mainUI.NewInputField();
            iField.transform.SetParent(varContent.transform, false);
            // The default name is, for example, "<chassis> cloned variant", and the field accepts
            // at most 24 characters.
            iField.text = workingChassis.ToString() + " cloned variant";
            iField.ForceLabelUpdate();
            iField.characterLimit = 24;
            // When editing ends, the name is checked against the cached variants of the working
            // chassis. A duplicate only shows a message and leaves the field in place.
            iField.onEndEdit.AddListener(delegate
            {bool unique = true;
                if (allVariants.TryGetValue(workingChassis, out var outVariants))
                {
                    if (outVariants.ContainsKey(iField.text))
                        unique = false;
                }
                if (unique)
                {
                    // The variant is converted to its serializable form, renamed, and written to
                    // persistentDataPath/variants/<chassis>/<name>.json with pretty-printed JSON.
                    VariantMini vMini = (VariantMini)diagram.variant;
                Variant v = vMini;
                v.name = iField.text;
                string fileFolder = Application.persistentDataPath + "/variants/" + workingChassis.ToString();
                if (!Directory.Exists(fileFolder))
                {
                    Directory.CreateDirectory(fileFolder);
                }
                vMini = v;
                string fileName = fileFolder + "/" + iField.text + ".json";
                File.WriteAllText(fileName, JsonUtility.ToJson(vMini, true));
                v.filename = fileName;
                // The chassis dictionary may not exist yet if this chassis was never read, so it
                // is created on demand.
                allVariants.TryGetValue(workingChassis, out var thisDict);
                if (thisDict == null)
                {
                    thisDict = new Dictionary<string, Variant>();
                    allVariants.Add(workingChassis,thisDict);
                }
                thisDict.Add(iField.text, v);
                // After the new variant becomes the diagram's variant, the list is rebuilt. Since
                // VarlistRefill clears every child of varContent, this also removes the name
                // field. No hard reset is done, so the new cache entry is kept.
                ResetVariantDiagram(v);
                VarlistRefill(workingChassis, false);
                
                
                if (onEndNamingAction != null)
                    onEndNamingAction.Invoke();
                }
                else
                {
                    MessageBox.QuickMessageBox("That name already exists!");
                }
            });
            iField.gameObject.AddComponent<LayoutElement>().preferredHeight = 32;
            // Focuses the new field right away and scrolls the list to the top, where the field is
            // moved.
            EventSystem.current.SetSelectedGameObject(iField.gameObject);
            variantsList.verticalNormalizedPosition = 1;
            iField.transform.SetAsFirstSibling();
        }

        /// <summary>
        /// Update the info bit at the top left.
        /// </summary>
        internal void TopLeftInfoUpdate()
        {
            // Writes "<chassis>: <variant name>" into the second child of the top-left info block.
            // It reads diagram.variant, so a diagram must exist.
            topLeftInfo.GetChild(1).GetComponent<Text>().text = diagram.variant.chassis.ToString() + ": " + diagram.variant.name;
        }

        /// <summary>
        /// Forwards to the static Main.reader, so instance code can use it without a qualifier.
        /// </summary>
        public Main reader
        {
            get
            {
                return Main.reader;
            }
        }
        
        /// <summary>
        /// All known variants, by chassis and then by variant name.
        /// </summary>
        public static Dictionary<Mech.Chassis, Dictionary<string, Variant>> allVariants
        {
            // Created lazily and static, so the cache is shared by every lab instance and outlives
            // a closed lab.
            get
            {
                if (_allVariants == null)
                {
                    _allVariants = new Dictionary<Mech.Chassis, Dictionary<string, Variant>>();
                }
                return _allVariants;
            }
        }

        /// <summary>
        /// Read-only chassis selection when no mechlab active
        /// </summary>
        public Mech.Chassis workingChassis 
        { 
            // The chassis of the variant being edited takes priority. The stored fallback is used
            // only when no diagram or variant exists.
            get
            {
                if (diagram != null)
                {
                    if (diagram.variant != null)
                        return diagram.variant.chassis;
                }
                return _workingVoidChassis;
            }       
            // Writes are ignored while a variant is loaded, because the getter would not return
            // the written value anyway.
            set
        { if (diagram != null) if (diagram.variant != null) return;
            _workingVoidChassis = value; }
        }

        /// <summary>
        /// Tries chassis IDs 0 through 31 and reads variants only for those Mech.ChassisAvailable
        /// accepts. Nothing is hard-reset, so chassis already in the cache are left alone.
        /// </summary>
        public static void ReadAllVariants()
        {
            for (int i = 0; i < 32; i++)
            {
                if (Mech.ChassisAvailable((Mech.Chassis)i))
                {
                    ReadChassisVariants((Mech.Chassis)i, false);
                }
            }
        }

        /// <summary>
        /// Fills the cache for one chassis, and only when it has no entry yet. A hard reset drops
        /// the entry first so everything is read again from disk and resources.
        /// </summary>
        public static void ReadChassisVariants(Mech.Chassis forChassis, bool hardReset = false)
        {
            if (hardReset)
            {
                if (allVariants.ContainsKey(forChassis))
                    allVariants.Remove(forChassis);
            }
            allVariants.TryGetValue(forChassis, out var forChassisOut);
            if (forChassisOut == null)
            {
                allVariants.Add(forChassis, new Dictionary<string, Variant>());
                forChassisOut = allVariants[forChassis];
                // Stock variants come from Resources under Variants/<chassis>, keyed by asset name
                // and marked read-only. They are added before user files, so a user file with the
                // same name is skipped later.
                if (Main.reader.loadStockMechs)
                    foreach (TextAsset item in Resources.LoadAll<TextAsset>("Variants/"+forChassis.ToString()))
                {
                    VariantMini vMini = null;
                    try
                    {
                        // A parse failure is logged and the asset is skipped, not thrown.
                        vMini = JsonUtility.FromJson<VariantMini>(item.text);
                    }
                    catch
                    {
                        Debug.LogError("Could not read variant for chassis ID " + forChassis.ToString());
                    }
                    if (vMini != null)
                    {
                        Variant v = (Variant)vMini;
                        // An asset whose chassis differs from the folder's chassis is ignored.
                        if (v.chassis == forChassis)
                        {
                            switch (vMini.name)
                            {
                                case null:
                                case "":
                                    vMini.name = Path.GetFileNameWithoutExtension(item.name);
                                    break;
                            }
                            v.name = item.name;
                            v.readOnly = true;
                            forChassisOut.TryGetValue(item.name, out var outVar);
                            if (outVar == null)
                            {
                                bool CANTOVERRIDE = true;
                                if (CANTOVERRIDE)
                                    forChassisOut.Add(item.name, v);
                            }
                        }
                    }
                    // Each text asset is unloaded once it has been parsed.
                    Resources.UnloadAsset(item);
                    }
                // User variants are read from every file in persistentDataPath/variants/<chassis>.
                // The folder is created first so GetFiles does not fail on a fresh install.
                string fileFolder = Application.persistentDataPath + "/variants/" + forChassis.ToString();
                if (!Directory.Exists(fileFolder))
                {
                    Directory.CreateDirectory(fileFolder);
                }
                string[] userFiles = Directory.GetFiles(fileFolder);
                foreach (string file in userFiles)
                {
                    VariantMini vMini = null;
                    try
                    {
                        vMini = JsonUtility.FromJson<VariantMini>(File.ReadAllText(file));
                    }
                    catch
                    {
                        Debug.LogError("Could not read variant for chassis ID " + forChassis.ToString());
                    }
                    if (vMini != null)
                    {
                        // A file with no stored name falls back to its file name, so "Foo.json"
                        // becomes "Foo".
                        switch (vMini.name)
                        {
                            case null:
                            case "":
                                vMini.name = Path.GetFileNameWithoutExtension(file);
                                break;
                        }
                        // A name already in the cache is skipped, whether it came from a stock
                        // asset or an earlier file. The first one read wins.
                        if (!forChassisOut.TryGetValue(vMini.name,out var outVar))
                        {
                            Variant vNew = (Variant)vMini;
                            if (vNew.chassis == forChassis)
                            {
                                bool CANOVERRIDE = true;
                                if (CANOVERRIDE)
                                {
                                    // The entry keeps the file path, which the discard dialogs
                                    // later use to reload it from disk.
                                    forChassisOut.Add(vMini.name, vNew);
                                    forChassisOut[vMini.name].name = vMini.name;
                                    forChassisOut[vMini.name].filename = file;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the variant list for a chassis and returns the variant that ends up at the top
        /// of the list. It returns null only if the list is empty, which the placeholder below
        /// rules out.
        /// </summary>
        Variant VarlistRefill(Mech.Chassis forChassis, bool hardReset = false)
        {
            ZFont lrgGreenFont = ZFont.GetByName(mainUI.fonts, "lab_large_green");
            // Existing rows are destroyed first, including any pending clone name field.
            foreach (Transform item in varContent.transform)
            {
                Destroy(item.gameObject);
            }
            ReadChassisVariants(forChassis, hardReset);
            Dictionary<string, Variant> thisDict = null;
            allVariants.TryGetValue(forChassis, out thisDict);
            Variant out_loadVariant = null;
            // When a chassis has no variants at all, an in-memory "Empty" variant is added. It is
            // keyed by the would-be path .../Empty.json and never written to disk. Its label still
            // reads "Empty" because the extension and folder are stripped.
            if (thisDict.Count <= 0)
            {
                out_loadVariant = new Variant(forChassis, true);
                string fileFolder = Application.persistentDataPath + "/variants/" + forChassis.ToString();
                if (!Directory.Exists(fileFolder))
                {
                    Directory.CreateDirectory(fileFolder);
                }
                string fileName = fileFolder + "/Empty.json";
                out_loadVariant.name = "Empty";
                thisDict.Add(fileName, out_loadVariant);
            }
            if (thisDict.Count > 0)
            {
                // Maps each variant to its row for this build only. The click handlers capture it
                // so they can retarget a row when its variant is reloaded.
                Dictionary<Variant, VariantListItem> variantListItems = new Dictionary<Variant, VariantListItem>();
                foreach (var thisVariant in thisDict)
                {
                    out_loadVariant = thisVariant.Value;    // Variant stuffed inside
                    // The label is the key with folder and extension stripped. A cached name
                    // "AB.2" would therefore show as "AB".
                    string vstr = Path.GetFileNameWithoutExtension(thisVariant.Key); // FileName without extension
                    Image varInd = CreateImageRect(varContent.rectTransform);
                    varInd.sprite = mainUI.mLabContainer4;

                    VariantListItem vli = varInd.gameObject.AddComponent<VariantListItem>();
                    vli.myVariant = thisVariant.Value;

                    var vInd = varInd.gameObject.AddComponent<MechLabLitItem>();
                    vInd.litItemType = MechLabLitItem.LitItemType.Variant;
                    vInd.myRef = thisVariant.Value;
                    RectTransform varIndRect = varInd.rectTransform;
                    HorizontalLayoutGroup varIndGoup = varIndRect.gameObject.AddComponent<HorizontalLayoutGroup>();
                    varIndGoup.childForceExpandHeight = false;
                    varIndGoup.childForceExpandWidth = false;
                    varIndGoup.childControlHeight = true;
                    varIndGoup.childControlWidth = true;
                    varIndGoup.childAlignment = TextAnchor.MiddleCenter;
                    varIndRect.gameObject.AddComponent<LayoutElement>().preferredHeight = 32;
                    Text varIndName = CreateTextRect(lrgGreenFont, varIndRect);
                    varIndName.gameObject.AddComponent<LayoutElement>();
                    varIndName.text = vstr;
                    // Read-only (stock) entries get a different text color from user variants.
                    if (out_loadVariant.readOnly)
                        varIndName.color = new Color(0.7921569f, 0.5529412f, 0f, 1);
                    Button entryButton = varInd.gameObject.AddComponent<Button>();
                    entryButton.onClick.AddListener(delegate
                    {
                        // The actual switch. It loads the clicked variant into the diagram and
                        // stores it in the lance slot being edited. The model is rebuilt only when
                        // the skin changes, because cached models keep the skin they were built
                        // with.
                        UnityAction DoChange = new UnityAction(() =>
                        {
                            int prevSkin = diagram.variant.skin;
                            ResetVariantDiagram(vli.myVariant);
                            Main.variantSelection[editingIndex] = vli.myVariant;
                            entryButton.Select();
                            if (vli.myVariant.skin != prevSkin)
                            {
                                skinsList.SetValueWithoutNotify(vli.myVariant.skin);
                                MechVisualUpdate(vli.myVariant.chassis, true);
                            }
                        });
                        // With no variant loaded, the click does nothing.
                        if (diagram.variant != null)
                        {
                            if (diagram.variant.modified)
                            {
                                // Discarding reloads the saved file over the modified cache entry.
                                // It then moves the row mapping from the old variant object to the
                                // reloaded one, so the row now refers to the reloaded variant.
                                UnityAction thenDo = new UnityAction(() =>
                                {
                                    try
                                    {
                                        string realFilename = allVariants[diagram.variant.chassis][diagram.variant.name].filename;
                                        VariantMini vmret = JsonUtility.FromJson<VariantMini>(File.ReadAllText(realFilename));
                                        if (vmret != null)
                                        {
                                            Variant v = (Variant)vmret;
                                            v.filename = realFilename;
                                            allVariants[diagram.variant.chassis][diagram.variant.name] = v;
                                            if (variantListItems.TryGetValue(diagram.variant,out var oldItem))
                                            {
                                                variantListItems.Remove(diagram.variant);
                                                oldItem.myVariant = v;
                                                variantListItems.Add(v, oldItem);
                                            }
                                        }
                                        else
                                        {
                                            MessageBox.QuickMessageBox("Failed to restore "+diagram.variant.name+"\nfrom archive!");
                                        }
                                    }
                                    catch
                                    {
                                        // On any read failure, a message is shown but the switch
                                        // below still runs.
                                        MessageBox.QuickMessageBox("Incorrect filename operation.");
                                    }
                                    DoChange();
                                });
                                MessageBox.QuickDialog("Changes have been made to "+diagram.variant.name+".\nWould you like to discard them?", thenDo, delegate { Debug.Log("Cancel change variant"); }, "OK", "CANCEL");
                            }
                            else
                            {
                                DoChange();
                            }
                        }
                    });
                    // Every row is selected as it is built. Each row is also moved to the top, so
                    // the last one built, which is the returned variant, is the one left selected.
                    entryButton.Select();
                    
                    // A flexible spacer fills the rest of the row, keeping the name at its
                    // preferred width.
                    Image gap = CreateImageRect(varIndRect);
                    LayoutElement gapLayout = gap.gameObject.AddComponent<LayoutElement>();
                    gapLayout.flexibleWidth = 1;
                    varInd.rectTransform.SetAsFirstSibling();
                    variantListItems.Add(thisVariant.Value, vli);
                }
                
            }
            return out_loadVariant;
        }

        /// <summary>
        /// Builds the lance bar: one clickable icon per entry of Main.variantSelection. It clones a
        /// hidden template child of the prefab and destroys the template at the end.
        /// </summary>
        private void LanceIconsCreate()
        {
            // The selection is clamped before it is iterated, so the loop below sees the clamped
            // list.
            Main.VariantSelectionClamp();
            partySel = Instantiate(mainUI.prefabs[7]).GetComponent<RectTransform>();
            partySel.SetParent(center.rectTransform, false);
            partySel.localPosition = new Vector3(0, uiHeight / 2, 0);
            GameObject orig = partySel.transform.GetChild(0).gameObject;
            orig.SetActive(false);
            int ndx = 0;
            foreach (var selectionVariant in Main.variantSelection)
            {
                GameObject GO = Instantiate(orig);
                GO.transform.SetParent(orig.transform.parent, false);
                GO.SetActive(true);
                // UnMech3 chassis take their sprites directly from the chassis definition,
                // icons[0] for normal and icons[1] for pressed, and the replacer component is
                // removed. Other chassis keep the replacer, yellow for the slot being edited and
                // green for the rest.
                switch (Mech.ChassisFromGame(selectionVariant.chassis))
                {
                    case Mech.ChassisGame.UnMech3:
                        var zReplacer = GO.GetComponent<ZImageReplacer>();
                        DestroyImmediate(zReplacer);
                        GO.GetComponent<Image>().sprite = reader.GetNewMechDFN(selectionVariant.chassis).icons[0];
                        break;
                    default:
                        ZImageReplacer zIR = GO.GetComponent<ZImageReplacer>();
                        
                        if (editingIndex == ndx)
                        {
                            zIR.replaceWith = MechIcon_Yellow(selectionVariant.chassis);
                            
                        }
                        else
                        {
                            zIR.replaceWith = MechIcon_Green(selectionVariant.chassis);
                        }
                        break;
                }
                // Each closure needs its own copy of the index. Capturing ndx itself would give
                // every button its final value.
                int thisEdIndex = ndx;

                Button selectMech = GO.AddComponent<Button>();
                selectMech.onClick.AddListener(delegate {
                    // A slot switch refreshes the list for that chassis, loads the slot's variant,
                    // marks the slot as edited, syncs the skin dropdown and forces a model
                    // rebuild.
                    UnityAction DoChange = new UnityAction(() =>
                    {
                        int prevSkin = diagram.variant.skin;
                        VarlistRefill(selectionVariant.chassis,false);
                        ResetVariantDiagram(selectionVariant);
                        editingIndex = thisEdIndex;
                        skinsList.SetValueWithoutNotify(selectionVariant.skin);
                        MechVisualUpdate(selectionVariant.chassis, true);
                    });
                    // The switch runs through ChangeAndCheck, which first returns the lab to the
                    // overview page.
                    mainUI.StartCoroutine(ChangeAndCheck(DoChange));
                });
                selectMech.transition = Selectable.Transition.SpriteSwap;
                SpriteState sps = new SpriteState();
                switch (Mech.ChassisFromGame(selectionVariant.chassis))
                {
                    case Mech.ChassisGame.UnMech3:
                        sps.pressedSprite = reader.GetNewMechDFN(selectionVariant.chassis).icons[1];
                        break;
                    default:
                        sps.pressedSprite = mainUI.cachedSprites.GetByName(MechIcon_Yellow(selectionVariant.chassis));
                        break;
                }
                // Selected, highlighted and pressed all use the same sprite, so a hovered or
                // focused icon looks the same as the active one.
                sps.selectedSprite = sps.pressedSprite;
                sps.highlightedSprite = sps.pressedSprite;
                selectMech.spriteState = sps;
                ndx++;
            }
            Destroy(orig);
        }

        /// <summary>
        /// Switches to the overview page, waits until the end of the frame, and only then checks
        /// for unsaved changes and runs the switch.
        /// </summary>
        IEnumerator<WaitForEndOfFrame> ChangeAndCheck(UnityAction DoChange)
        {
            if (page != Page.Overview)
                page = Page.Overview;
            yield return new WaitForEndOfFrame();
            ChangeChassis(DoChange);
        }

        /// <summary>
        /// If the current variant is modified, asks to discard the changes. OK reloads the saved
        /// file into the cache and then runs DoChange, while Cancel only logs. This path has no
        /// try/catch, so a read exception ends it before DoChange runs.
        /// </summary>
        private void ChangeChassis (UnityAction DoChange)
        {
            if (diagram.variant.modified)
            {
                UnityAction thenDo = new UnityAction(() =>
                {
                    string realFilename = allVariants[diagram.variant.chassis][diagram.variant.name].filename;
                    VariantMini vmret = JsonUtility.FromJson<VariantMini>(File.ReadAllText(realFilename));
                    if (vmret != null)
                    {
                        Variant v = (Variant)vmret;
                        v.filename = realFilename;
                        allVariants[diagram.variant.chassis][diagram.variant.name] = v;
                    }
                    else
                    {
                        MessageBox.QuickMessageBox("Failed to restore " + diagram.variant.name + "\nfrom archive!");
                    }
                    DoChange();
                });
                MessageBox.QuickDialog("Changes have been made to " + diagram.variant.name + ".\nWould you like to discard them?", thenDo, delegate { Debug.Log("Cancel change variant"); }, "OK", "CANCEL");
            }
            else
            {
                DoChange();
            }
        }

        /// <summary>
        /// The flag collapses repeated requests into one rebuild. ResetVariantDiagram calls this
        /// every time.
        /// </summary>
        void LanceIconsUpdate()
        {
            if (!_updatingLanceIcons)
            {
                _updatingLanceIcons = true;
                main.StartCoroutine(LanceIconsUpdateC());
            }
        }

        /// <summary>
        /// The rebuild waits for the end of the frame, then replaces the old bar and clears the
        /// flag so the next request can start a new rebuild.
        /// </summary>
        IEnumerator<WaitForEndOfFrame> LanceIconsUpdateC()
        {
            yield return new WaitForEndOfFrame();
            if (partySel != null)
            {
                Destroy(partySel.gameObject);
                partySel = null;
            }
            LanceIconsCreate();
            _updatingLanceIcons = false;
        }

        /// <summary>
        /// Swaps the diagram only when the variant differs. It records the variant as
        /// Main.lastMechlabVariant and rebuilds the armor panel for the new diagram. The info text,
        /// lance icons and loadout scroll position are refreshed even when the variant is the same.
        /// </summary>
        public void ResetVariantDiagram(Variant v)
        {
            if (diagram != null)
            {
                if (v != diagram.variant)
                {
                    diagram.Destroy();
                    Main.lastMechlabVariant = v;
                    if (v != null)
                    {
                        diagram = new MainUI.MechlabLayoutDiagram(v);
                        ArmorUI_Reset();
                    }
                }
            }
            TopLeftInfoUpdate();
            LanceIconsUpdate();
            loadoutScrollView.verticalNormalizedPosition = 1;
        }


        #endregion
        #region Armor UI

        /// <summary>
        /// Must run after the diagram is inside the panel
        /// </summary>
        public void ArmorUI_Reset()
        {
            // Any existing armor panel is destroyed so only one exists.
            if (armorUI != null)
            {
                Destroy(armorUI.gameObject);
                armorUI = null;
            }
            armorUI = MechlabArmorUI.Create();
            // The panel's local transform is reset after parenting so it sits at the center
            // panel's origin with unit scale.
            armorUI.transform.SetParent(center.rectTransform);
            armorUI.transform.localPosition = Vector3.zero;
            armorUI.transform.localRotation = Quaternion.identity;
            armorUI.transform.localScale = Vector3.one;
            // The panel is bound to the current diagram and sized to panelAverageTallest, so the
            // diagram must already be set.
            armorUI.labVariant = diagram;
            armorUI.main.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, panelAverageTallest);

        }
        #endregion

        #region Stockpile UI

        /// <summary>
        /// Hides only the stockpile items that have a blueprint. Items without one keep their
        /// current state.
        /// </summary>
        public void HideAllStockpileItems()
        {
            if (stockpileUI != null)
            {
                foreach (var item in stockpileUI.items)
                {
                    var cBP = item.blueprint;
                    if (cBP != null)
                        item.main.gameObject.SetActive(false);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs once per frame and assumes the diagram, stockpile, armor panel and model all exist.
        /// </summary>
        public void Update()
        {
            diagram.Update();
            stockpileUI.Update();

            switch (page)
            {
                // The variant, chassis and loadout panels are visible only on the overview page.
                case Page.Overview:
                    variantsPanel.gameObject.SetActive(true);
                    chassisPanel.gameObject.SetActive(true);
                    loadoutPanel.gameObject.SetActive(true);
                    break;
                default:
                    variantsPanel.gameObject.SetActive(false);
                    chassisPanel.gameObject.SetActive(false);
                    loadoutPanel.gameObject.SetActive(false);
                    break;
            }

            #region armorUI stuff and wotnot
            armorUI.transform.localPosition = Vector3.zero;
            bool showArms = displayType == ItemDisplayType.Armor && page != Page.Overview;
            // SetActive is called only when the wanted state differs from the current one. The
            // armor panel shows only in Armor display mode and never on the overview.
            if (showArms!= armorUI.gameObject.activeInHierarchy)
            {
                armorUI.gameObject.SetActive(showArms);
            }
            #endregion

            mechImg.transform.localPosition = new Vector3(0, uiHeight * 0.125f);
            // Turns the model by -45 degrees per second about its own Y axis, a full turn every 8
            // seconds.
            mechVisual.transform.Rotate(0, -45 * Time.deltaTime, 0, Space.Self);
            // On the overview page Escape closes the lab, and on any other page it returns to the
            // overview.
            if(Keyboard.current[UnityEngine.InputSystem.Key.Escape].wasPressedThisFrame)
            {
                switch(page)
                {
                    case Page.Overview:
                        CloseLab();
                        break;
                    default: 
                        page = MechLab.Page.Overview;
                        break;
                }
            }
        }
    }
}
