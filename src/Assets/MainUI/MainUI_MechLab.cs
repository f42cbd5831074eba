/*
 * Builds the whole mech lab screen inside the MechLab constructor. The right column holds a
 * sortable chassis list and a variants list with New, Clone, Save and Delete buttons. The center
 * holds stats, a skin dropdown and a mech preview rendered by its own camera; the left holds the
 * loadout panel, and a bottom bar holds page buttons. Button handlers are closures that read
 * shared fields such as diagram, workingChassis, editingIndex and allVariants when clicked, not
 * when built, so they work although diagram and editingIndex are set only at the end. Variants
 * live in allVariants per chassis, keyed by name, and are written as JSON under
 * persistentDataPath/variants/<chassis>/<name>.json through a VariantMini conversion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Networking;


public partial class MainUI : MonoBehaviour
{	
	// Mechlab
	public partial class MechLab
	{
		/// <summary>
		/// Maps a chassis to a GameObject; this constructor never reads or writes it.
		/// </summary>
		Dictionary<Mech.Chassis, GameObject> mechVisuals = new Dictionary<Mech.Chassis, GameObject>();

		/// <summary>
		/// m is the variant to open; preselMech becomes editingIndex, the slot of
		/// Main.variantSelection that chassis clicks and saves write into. Every panel sits under
		/// main, which is sized uiWidth by uiHeight, and most placements below are fractions of
		/// those two values.
		/// </summary>
		public MechLab(Variant m, int preselMech = 0)
        {
			
			// Clears the backing field before VarlistRefill and the several allVariants lookups
			// that follow in this constructor.
			_allVariants = null;


			// Pre-change checks

			if(m == null)
            {
				// A null argument is replaced by a fresh variant of the quick-settings chassis, so
				// everything below can read m.chassis and m.name.
				m = new Variant(Main.reader.quickSettings.chassis, true);
				m.name = "Dummy Mech";
            }

			if(m != null)
            {
				// workingChassis picks which allVariants entry and which variants subfolder the
				// New, Save and Delete handlers use.
				workingChassis = m.chassis;
            }

			// Start
			main = CreateImageRect(mainUI.transform);
			main.color = Color.black;

			// Black backdrop covering the full lab area; every other panel is parented to it.
			SetRectSize(main.rectTransform, uiWidth, uiHeight);

			// Parts
			right = CreateImageRect(main.rectTransform);
			right.sprite = mainUI.cachedSprites.GetByName("lab_panel_rightsingle");
			right.sprite.texture.wrapMode = TextureWrapMode.Clamp;
			right.gameObject.name = "Right";
			SetRectSize(right.rectTransform, uiWidth / 3f, uiHeight);
			// A pivot on the right edge plus x = uiWidth/2 pins the column's right edge to main's
			// right edge: with uiWidth 1920 it is 640 wide and spans x 320 to 960 from main's
			// pivot.
			right.rectTransform.pivot = new Vector2(1f, 0.5f);
			right.rectTransform.localPosition = new Vector3(uiWidth / 2f, 0f, 0f);

			ZFont font = ZFont.GetByName(mainUI.fonts, "lab_large_white");
			ZFont font2 = ZFont.GetByName(mainUI.fonts, "lab_large_green");
			ZFont font3 = ZFont.GetByName(mainUI.fonts, "wepstring_green");
			
			// Right
			// Chassis Selection
			chassisPanel = CreateEmptyRect(right.rectTransform);
			// Read after SetRectSize so the offsets below use the resized rect.
			float rightWidth = right.rectTransform.rect.width;
			float rightHeight = right.rectTransform.rect.height;
			// The height works out to uiHeight * 0.3, for example 324 for uiHeight 1080; the
			// variants panel further down gets the same size.
			SetRectSize(chassisPanel, (uiWidth / 3f) * 0.85f, ((uiHeight / 2f) - (uiHeight / 4f)) * 1.2f);
			// A positive y of 0.38 times half the column height puts the chassis list in the upper
			// half; the variants panel uses the same numbers with y negated.
			chassisPanel.localPosition = new Vector3(-(rightWidth / 2f) * 0.925f, (rightHeight / 2f) * 0.38f, 0f);
			var chassisVert = chassisPanel.gameObject.AddComponent<VerticalLayoutGroup>();
			chassisVert.childForceExpandHeight = false;
			chassisVert.childForceExpandWidth = true;
			chassisVert.childControlHeight = true;
			chassisVert.spacing = 8f;

			// Chassis Lab
			RectTransform invRT = UnityEngine.Object.Instantiate(mainUI.prefabs[28], chassisPanel,false).GetComponent<RectTransform>();
			var sortNameBtn = invRT.GetChild(0).GetComponent<Text>();
			var sortTonsBtn = invRT.GetChild(2).GetComponent<Text>();

			// Chassis list
			ScrollRect chassisScrollView = mainUI.NewScrollRect();
			chassisScrollView.transform.SetParent(chassisPanel, false);
			chassisScrollView.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;
			chassisScrollView.gameObject.GetComponent<Image>().color = Color.clear;
			chassisScrollView.verticalScrollbar.image.sprite = mainUI.mLabContainer3;
			chassisScrollView.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;
			LayoutElement chassisScrollLayout = chassisScrollView.gameObject.AddComponent<LayoutElement>();
			chassisScrollLayout.flexibleHeight = 1f;

			Image chassisContent = CreateImageRect(chassisScrollView.content);
			chassisScrollView.content.gameObject.AddComponent<VerticalLayoutGroup>();
			ContentSizeFitter chassisCSizeFitter = chassisScrollView.content.gameObject.AddComponent<ContentSizeFitter>();
			// PreferredSize lets the content grow with the number of rows, which gives the scroll
			// view a range to scroll.
			chassisCSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			chassisCSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
			chassisContent.color = Color.clear;
			chassisContent.raycastTarget = false;
			var chassisContentVert = chassisContent.gameObject.AddComponent<VerticalLayoutGroup>();
			chassisContentVert.padding.right = 4;
			chassisContentVert.padding.left = 4;
			chassisContentVert.spacing = 2f;
			chassisContentVert.childControlHeight = true;

            Dictionary<Mech.Chassis, Image> addedMeks = new Dictionary<Mech.Chassis, Image>();
            // Tries every chassis enum value from 0 to 31 and builds a row only where
            // Mech.ChassisAvailable agrees. Each row lays out the name, a flexible spacer, the
            // tonnage and a 20-pixel blank.
            for (int i = 0; i < 32; i++)
            {
                // Declared inside the loop, so each row's click closure captures its own chassis
                // rather than the last loop value.
                Mech.Chassis enumChas = (Mech.Chassis)i;
                if (Mech.ChassisAvailable(enumChas))
                {
                    Image bg = CreateImageRect(chassisContent.rectTransform);
                    bg.sprite = mainUI.mLabContainer4;
                    bg.type = Image.Type.Simple;
                    bg.color = Color.clear;

                    var litChassisButton = bg.gameObject.AddComponent<MechLabLitItem>();
                    litChassisButton.litItemType = MechLabLitItem.LitItemType.Chassis;
                    litChassisButton.myRef = enumChas;
                    
                    RectTransform rt = bg.rectTransform;
                    HorizontalLayoutGroup HLG_chassis = rt.gameObject.AddComponent<HorizontalLayoutGroup>();
                    HLG_chassis.childForceExpandHeight = false;
                    HLG_chassis.childForceExpandWidth = false;
                    HLG_chassis.childControlHeight = true;
                    HLG_chassis.childControlWidth = true;
                    HLG_chassis.childAlignment = TextAnchor.MiddleCenter;
                    HLG_chassis.padding.left = 12;
                    // Fixed 32-pixel row height; the row's HorizontalLayoutGroup controls its
                    // children's sizes inside it.
                    rt.gameObject.AddComponent<LayoutElement>().preferredHeight = 32f;
                    
                    Text chlTxt = CreateTextRect(font2, rt);
                    chlTxt.gameObject.AddComponent<LayoutElement>();
                    // The shown name depends on the team type of the quick-settings team, so one
                    // chassis can read differently per side.
                    chlTxt.text = Mech.ChassisLoreName(enumChas, IFF.teams[Main.reader.quickSettings.team].teamType);
                    // Kept so the two sort handlers can reorder the rows later; i is unique per
                    // pass, so Add never sees a duplicate key.
                    addedMeks.Add(enumChas, bg);

					Button chlBtn = bg.gameObject.AddComponent<Button>();
                    // The work runs as a callback given to ChangeChassis. VarlistRefill rebuilds
                    // the list for the clicked chassis and returns the variant to open; the
                    // diagram is reset to it and its variant stored in the editingIndex slot.
                    // SetValueWithoutNotify moves the dropdown without firing the skin listener,
                    // which would otherwise call MechVisualUpdate a second time.
                    chlBtn.onClick.AddListener(delegate { ChangeChassis(delegate {
						// Get the current skin setting
						var currSkin = Main.variantSelection[editingIndex].skin;

						// Get the random variant
						Variant rand = VarlistRefill(enumChas, false);

						// Reset the diagram to that variant
						ResetVariantDiagram(rand);

						// Save that variant in to the selection
						Main.variantSelection[editingIndex] = diagram.variant;

						// Set the skin
						skinsList.SetValueWithoutNotify(rand.skin);

						// Spawn the visual
						MechVisualUpdate(enumChas, true);
					}); });
                    
                    Image ttSpacer = CreateImageRect(rt);
                    LayoutElement ttlLay = ttSpacer.gameObject.AddComponent<LayoutElement>();
                    // Flexible width takes all leftover space, pushing the tonnage text to the
                    // row's right side.
                    ttlLay.flexibleWidth = 1f;
                    ttSpacer.raycastTarget = false;
                    
                    Text ddl = CreateTextRect(font2, rt);
                    ddl.gameObject.AddComponent<LayoutElement>();
                    // Tonnage shown is computed from the chassis' DFN data, the same value the
                    // tonnage sort uses.
                    ddl.text = Mech.TonnageFromDFN(enumChas, Mech.GetMechDFN(enumChas)).ToString();
                    ddl.raycastTarget = false;

                    RectTransform btnExtraArrow = CreateEmptyRect(rt);
                    var uiLayEl = btnExtraArrow.gameObject.AddComponent<LayoutElement>();
                    uiLayEl.preferredWidth = 20f;
                }
            }

            // Sort by name: rows are bucketed by lore name in a SortedList, which keeps keys in
            // ascending order by the default string comparer.
            sortNameBtn.gameObject.GetComponent<Button>().onClick.AddListener(delegate
			{
                var sortedForNames = new SortedList<string, List<Image>>();
                foreach (KeyValuePair<Mech.Chassis, Image> entry in addedMeks)
                {
                    string loreName = Mech.ChassisLoreName(entry.Key, IFF.teams[reader.quickSettings.team].teamType);
                    List<Image> loreImages = null;
                    // Rows with the same name share one bucket, so a duplicate name does not throw
                    // on Add; inside a bucket rows keep addedMeks' enumeration order.
                    if (!sortedForNames.TryGetValue(loreName, out loreImages))
                    {
                        loreImages = new List<Image>();
                        sortedForNames.Add(loreName, loreImages);
                    }
                    loreImages.Add(entry.Value);
                }
                // Moving each row to last, in ascending key order, leaves the children sorted:
                // with rows Zeta then Alpha, Alpha is moved to the end first and Zeta after it,
                // giving Alpha, Zeta.
                foreach (var sortedLoreName in sortedForNames)
                {
                    foreach (var loreName in sortedLoreName.Value)
                    {
                        loreName.rectTransform.SetAsLastSibling();
                    }
                }

            });
            sortTonsBtn.gameObject.GetComponent<Button>().onClick.AddListener(delegate
            {
                var sortedForNames = new SortedList<int, List<Image>>();
                foreach (KeyValuePair<Mech.Chassis, Image> entry in addedMeks)
                {
                    // Tonnage is cast to int as the key, so the list ends lightest first, for
                    // example 20, 35, 100, and equal tonnages share a bucket.
                    int chasTons = (int)Mech.TonnageFromDFN(entry.Key, Mech.GetMechDFN(entry.Key));
                    List<Image> loreImages = null;
                    if (!sortedForNames.TryGetValue(chasTons, out loreImages))
                    {
                        loreImages = new List<Image>();
                        sortedForNames.Add(chasTons, loreImages);
                    }
                    loreImages.Add(entry.Value);
                }
                foreach (var sortedLoreName in sortedForNames)
                {
                    foreach (var loreName in sortedLoreName.Value)
                    {
                        loreName.rectTransform.SetAsLastSibling();
                    }
                }

            });

            // Variants
            variantsPanel = CreateEmptyRect(right.rectTransform);
			float variantsPanelWidth = right.rectTransform.rect.width;
			float variantsPanelHeight = right.rectTransform.rect.height;
			SetRectSize(variantsPanel, (uiWidth / 3f) * 0.85f, ((uiHeight / 2f) - (uiHeight / 4f)) * 1.2f);
			// Same size as the chassis panel, placed at the mirrored negative y in the lower half
			// of the right column.
			variantsPanel.localPosition = new Vector3(-(variantsPanelWidth / 2f) * 0.925f, -variantsPanelHeight / 2f * 0.38f, 0f);
			var variantsVert = variantsPanel.gameObject.AddComponent<VerticalLayoutGroup>();
			variantsVert.childForceExpandHeight = false;
			variantsVert.childForceExpandWidth = true;
			variantsVert.childControlHeight = true;
			variantsVert.spacing = 8f;

			// Variants Title
			Text varTitle = CreateTextRect(font, variantsPanel);
			varTitle.raycastTarget = false;
			varTitle.gameObject.AddComponent<LayoutElement>();
			varTitle.text = "VARIANTS";


			// Variants list
			ScrollRect variantsList = mainUI.NewScrollRect();
			variantsList.transform.SetParent(variantsPanel, false);
			// Half-transparent black behind the variant rows, unlike the clear chassis list.
			variantsList.gameObject.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
			variantsList.verticalScrollbar.image.sprite = mainUI.mLabContainer3;
			variantsList.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;
			LayoutElement varScrollLayout = variantsList.gameObject.AddComponent<LayoutElement>();
			varScrollLayout.flexibleHeight = 1f;

			// Kept as a field; the New handler parents its name entry field under it.
			varContent = CreateImageRect(variantsList.content);
			variantsList.content.gameObject.AddComponent<VerticalLayoutGroup>();
			ContentSizeFitter varCSizeFitter = variantsList.content.gameObject.AddComponent<ContentSizeFitter>();
			varCSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			varCSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
			varContent.color = Color.clear;
			varContent.raycastTarget = false;
			var varContentVert = varContent.gameObject.AddComponent<VerticalLayoutGroup>();
			varContentVert.padding.right = 4;
			varContentVert.padding.left = 4;
			varContentVert.spacing = 2f;
			varContentVert.childControlHeight = true;

			variantsList.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;

			// Fills the variants list for the starting chassis; this runs before diagram exists,
			// and the returned variant is ignored here.
			VarlistRefill(m.chassis, false);

			// Variants list buttons
			{
				RectTransform buttonsRT = CreateEmptyRect(variantsPanel);
				var HLG = buttonsRT.gameObject.AddComponent<HorizontalLayoutGroup>();
				HLG.childControlHeight = true;
				HLG.childForceExpandHeight = false;
				HLG.childControlWidth = true;
				HLG.childForceExpandWidth = false;
				HLG.spacing = 24f;

				buttonsRT.gameObject.AddComponent<LayoutElement>();

				Text btnNew = CreateTextRect(font3, buttonsRT);
				btnNew.text = "New";
				Button btnNew_Btn = btnNew.gameObject.AddComponent<Button>();
				// New puts a name entry field at the head of the variants list; the variant is
				// created only when editing ends.
				btnNew_Btn.onClick.AddListener(delegate
				{
					InputField iField = mainUI.NewInputField();
					iField.transform.SetParent(varContent.transform, false);
					iField.text = workingChassis.ToString() + " variant";
					iField.ForceLabelUpdate();
					// Names are capped at 24 characters; the same text becomes both the dictionary
					// key and the file name.
					iField.characterLimit = 24;
					iField.onEndEdit.AddListener(delegate (string a)
					{
						// workingChassis is read when editing ends, not when New was clicked. On a
						// duplicate name the message shows and the entry field stays in the list.
						if (allVariants.TryGetValue(workingChassis, out var outVariants) && outVariants.ContainsKey(iField.text))
						{
							MessageBox.QuickMessageBox("That name already exists!");
							return;
						}
						Variant newVariant = new Variant(workingChassis, true); // Create a new variant
						newVariant.name = iField.text;

						// Save new variant
						string varDir = Application.persistentDataPath + "/variants/" + workingChassis.ToString();
						// For a chassis named X and name "My build" the file is
						// persistentDataPath/variants/X/My build.json; the folder is created on
						// first save.
						if (!Directory.Exists(varDir))
						{
							Directory.CreateDirectory(varDir);
						}

						// Serialized through the VariantMini conversion, so the JSON holds
						// whatever VariantMini carries; filename is set afterwards to the path
						// just written.
						VariantMini vm = (VariantMini)newVariant;
						string filePath = varDir + "/" + iField.text + ".json";
						File.WriteAllText(filePath, JsonUtility.ToJson(vm, true));
						newVariant.filename = filePath;

						// Add to the list of variants
						Dictionary<string, Variant> mekEntry = null;
						// The chassis may have no entry yet, for example for its first user
						// variant, so an inner dictionary is added. The ContainsKey check above
						// keeps the Add below from throwing on a repeated name.
						allVariants.TryGetValue(workingChassis, out mekEntry);
						if(mekEntry == null)
						{
							mekEntry = new Dictionary<string, Variant>();
							allVariants.Add(workingChassis, mekEntry);
						}
						mekEntry.Add(iField.text, newVariant);
						
						ResetVariantDiagram(newVariant);
						VarlistRefill(workingChassis, false);

					});

					iField.gameObject.AddComponent<LayoutElement>().preferredHeight = 32f;
					// Focusing the field, scrolling to the top (normalized 1) and making it the
					// first child puts the name entry in view at the head of the list.
					EventSystem.current.SetSelectedGameObject(iField.gameObject);
					variantsList.verticalNormalizedPosition = 1;
					iField.transform.SetAsFirstSibling();
				});

				Text btnClone = CreateTextRect(font3, buttonsRT);
				btnClone.text = "Clone";
				Button btnClone_Btn = btnClone.gameObject.AddComponent<Button>();
				// diagram is read at click time, so Clone always acts on whatever variant is open
				// then.
				btnClone_Btn.onClick.AddListener(delegate { CloneAction(diagram,variantsList, null); });

				Text btnSave = CreateTextRect(font3, buttonsRT);
				btnSave.text = "Save";
				Button btnSave_Btn = btnSave.gameObject.AddComponent<Button>();
				btnSave_Btn.onClick.AddListener(delegate
				{
					// Save does nothing without a diagram; read-only (stock) variants only get the
					// message at the bottom.
					if (diagram != null)
					{
						Debug.Log("Saving variant " + diagram.variant.name + "...");
						if (!diagram.variant.readOnly)
						{
							Dictionary<string, Variant> mekEntry = null;
							allVariants.TryGetValue(workingChassis, out mekEntry);
							if (mekEntry != null)
							{
								foreach (var item in mekEntry)
								{
									// The open variant's key is found by comparing dictionary
									// values with ==, so the open variant has to be the stored
									// instance; the constructor's lookup near its end arranges
									// this for the first variant.
									if (item.Value == diagram.variant)
									{
										diagram.variant.modified = false;
										string varDir = Application.persistentDataPath + "/variants/" + workingChassis.ToString();
										if (!Directory.Exists(varDir))
										{
											Directory.CreateDirectory(varDir);
										}

										// Converting to VariantMini and back gives the diagram a
										// fresh Variant holding exactly what is about to be
										// written.
										VariantMini vm = (VariantMini)diagram.variant;
										diagram.variant = (Variant)vm;
										diagram.variant.filename = item.Value.filename;

										// The file name comes from the dictionary key, not from
										// the variant's name field, so the file always matches the
										// key it is stored under.
										string filePath = varDir + "/" + item.Key + ".json";
										File.WriteAllText(filePath, JsonUtility.ToJson(vm, true));

										MessageBox.QuickMessageBox("Variant " + Path.GetFileNameWithoutExtension(item.Key) + " saved");

										// The stored entry, the selection slot and
										// lastMechlabVariant all point at the round-tripped object
										// after this.
										mekEntry[item.Key] = diagram.variant;

                                        Main.variantSelection[editingIndex] = diagram.variant;
										Main.lastMechlabVariant = diagram.variant;

										diagram.variant = item.Value; // its panels still hold the open copy's criticals: build them anew for the saved one
										// item.Value is still the pre-save object because the
										// KeyValuePair was copied before the indexer write;
										// mekEntry[item.Key] is the round-tripped one.
										ResetVariantDiagram(mekEntry[item.Key]);
										VarlistRefill(workingChassis, false);
										// Leaves the loop right after the dictionary was written
										// to, so its enumerator is never advanced after the
										// change.
										break;
									}
								}
							}
						}
						else
						{
							MessageBox.QuickMessageBox("Stock variants must be cloned before\ndoing any changes to them.");
						}
					}
				});

				Text btnDelete = CreateTextRect(font3, buttonsRT);
				btnDelete.text = "Delete";
				Button btnDelete_Btn = btnDelete.gameObject.AddComponent<Button>();
				btnDelete_Btn.onClick.AddListener(delegate
				{

					if (diagram != null)
					{
						if (diagram.variant != null)
						{
							if (!diagram.variant.readOnly)
							{

								Dictionary<string, Variant> mekEntry = null;
								allVariants.TryGetValue(workingChassis, out mekEntry);
								// Stays null when the open variant is not in the dictionary or its
								// file is not on disk; then the list and diagram are left alone.
								string removeKey = null;
								if (mekEntry != null)
								{
									foreach (var item in mekEntry)
									{
										if (item.Value == diagram.variant)
										{
											string varDir = Application.persistentDataPath + "/variants/" + workingChassis.ToString();
											string filePath = varDir + "/" + item.Key + ".json";
											// The entry is removed only when its JSON file exists;
											// otherwise no message is shown and nothing changes.
											if (File.Exists(filePath))
											{
												File.Delete(filePath);
												removeKey = item.Key;
												MessageBox.QuickMessageBox("Variant " + Path.GetFileNameWithoutExtension(item.Key) + " deleted.");
											}
											break;
										}
									}
								}
								if (removeKey != null)
								{
									// Removal happens after the loop, so the dictionary is not
									// changed while it is being enumerated.
									mekEntry.Remove(removeKey);

									// Opens the first remaining variant in enumeration order; if
									// none are left, the diagram keeps showing the deleted
									// variant.
									foreach (var item in mekEntry.Values)
									{
										ResetVariantDiagram(item);
										break;
									}
									VarlistRefill(workingChassis, false);
								}
							}
							else
							{
								MessageBox.QuickMessageBox(diagram.variant.name + " is a stock variant\nand cannot be removed.");
							}
						}
					}
				});
			}

			// Center
			// Overview
			center = CreateImageRect(main.rectTransform);
			center.sprite = mainUI.cachedSprites.GetByName("lab_panel_center");
			center.sprite.texture.wrapMode = TextureWrapMode.Clamp;
			center.gameObject.name = "Mid";
			// Center column: one third of the width, centered on main, between the left and right
			// columns.
			SetRectSize(center.rectTransform, uiWidth / 3f, uiHeight);
			center.rectTransform.pivot = new Vector2(0.5f, 0.5f);
			center.rectTransform.localPosition = new Vector3(0f, 0f, 0f);
			var centerVerti = center.gameObject.AddComponent<VerticalLayoutGroup>();
			centerVerti.childForceExpandWidth = true;
			centerVerti.childForceExpandHeight = false;
			centerVerti.childControlHeight = false;
			centerVerti.childAlignment = TextAnchor.MiddleLeft;


            // Overview stats
            RectTransform statsRTransform = CreateEmptyRect(center.rectTransform.parent);
            statsRTransform.pivot = new Vector2(0.5f, 0f);
            // With uiHeight 1080, the bottom bar spans y -540 to -405, so the stats block's bottom
            // pivot sits at -405 right on top of it and is 1080 / 4 * 0.76 = 205.2 tall.
            statsRTransform.localPosition = new Vector3(0f,-(uiHeight / 2f) + (uiHeight * 0.125f), 0f);
            SetRectSize(statsRTransform, uiWidth / 3f, (uiHeight / 4f)*0.76f);
            var statsVerti = statsRTransform.gameObject.AddComponent<VerticalLayoutGroup>();
            statsVerti.childControlHeight = true;
            statsVerti.childControlWidth = true;
            statsVerti.childForceExpandHeight = false;
            statsVerti.childForceExpandWidth = true;
            // One 32-pixel padding value is copied to all four sides.
            statsVerti.padding.left = 32;
            statsVerti.padding.right = statsVerti.padding.left;
            statsVerti.padding.top = statsVerti.padding.left;
            statsVerti.padding.bottom = statsVerti.padding.left;

            Text stateDataHeader = CreateTextRect(ZFont.GetByName(mainUI.fonts, "lab_large_white"), statsRTransform);
            stateDataHeader.text = "'MECH DATA";
            stateDataHeader.alignment = TextAnchor.UpperLeft;
            stateDataHeader.raycastTarget = false;

            mainStats = CreateTextRect(ZFont.GetByName(mainUI.fonts, "mech_string"), statsRTransform);
            // Starting text only; mainStats and errorStats are fields that other methods can
            // rewrite.
            mainStats.text = "Tons used:";
            mainStats.alignment = TextAnchor.UpperRight;
            mainStats.raycastTarget = false;
            mainStats.gameObject.AddComponent<Shadow>();
            // Overflow lets long stat or error text run past the rect instead of being cut off.
            mainStats.verticalOverflow = VerticalWrapMode.Overflow;
            errorStats = CreateTextRect(ZFont.GetByName(mainUI.fonts, "wepstring_red"), statsRTransform);
            errorStats.text = "";
            errorStats.alignment = TextAnchor.UpperRight;
            errorStats.raycastTarget = false;
            errorStats.gameObject.AddComponent<Shadow>();
            errorStats.verticalOverflow = VerticalWrapMode.Overflow;


            // Skins Dropdown
            skinsList = mainUI.DropDownCopy();
			skinsList.transform.SetParent(center.rectTransform, false);
			LayoutElement skLay = skinsList.gameObject.AddComponent<LayoutElement>();
			// ignoreLayout keeps center's VerticalLayoutGroup from placing the dropdown, so the
			// localPosition set below sticks.
			skLay.ignoreLayout = true;
			skinsList.ClearOptions();
			var list = new List<Dropdown.OptionData>();
			// Eight options from Mech.SkinName(0..7), so the dropdown index equals the skin number
			// stored on the variant.
			for (int i = 0; i < 8; i++)
			{
				Dropdown.OptionData option = new Dropdown.OptionData(Mech.SkinName(i));
				list.Add(option);
			}
			skinsList.AddOptions(list);
			// Changing the skin writes to the open variant and respawns its visual; chassis clicks
			// bypass this with SetValueWithoutNotify.
			skinsList.onValueChanged.AddListener(delegate (int a)
			{
				if (diagram.variant != null)
				{
					diagram.variant.skin = skinsList.value;
					MechVisualUpdate(diagram.variant.chassis, true);
				}
			});
			// Example: uiHeight 1080 puts the dropdown 135 units below center's pivot.
			skinsList.transform.localPosition = new Vector3(0f, -(uiHeight / 2f)*0.25f, 0f);


			// Left
			left = CreateImageRect(center.rectTransform);
			left.sprite = mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
			left.sprite.texture.wrapMode = TextureWrapMode.Clamp;
			left.gameObject.name = "Left";
			SetRectSize(left.rectTransform, uiWidth / 3f, uiHeight);
			left.rectTransform.pivot = new Vector2(0f, 0.5f);
			// Moved under main keeping its world position; the localPosition set next then counts
			// from main's pivot.
			left.rectTransform.SetParent(main.rectTransform);
			// Pivot on the left edge at x = -uiWidth/2 pins the column to main's left edge,
			// mirroring the right column.
			left.rectTransform.localPosition = new Vector3(-uiWidth / 2f, 0f, 0f);

			topLeftInfo = UnityEngine.Object.Instantiate(mainUI.prefabs[5]).GetComponent<RectTransform>();
			topLeftInfo.SetParent(left.rectTransform, false);
			// Both info prefabs are placed at y = uiHeight/2, the top edge of their columns.
			topLeftInfo.localPosition = new Vector3(0f, (uiHeight / 2f), 0f);

			topRightInfo = UnityEngine.Object.Instantiate(mainUI.prefabs[6]).GetComponent<RectTransform>();
			topRightInfo.SetParent(right.rectTransform, false);
			topRightInfo.localPosition = new Vector3(0f, (uiHeight / 2f), 0f);

			LanceIconsCreate();

			loadoutPanel = UnityEngine.Object.Instantiate(mainUI.prefabs[19]).GetComponent<RectTransform>();
			loadoutPanel.SetParent(left.rectTransform, false);
			float loadoutPanelWidth = left.rectTransform.rect.width;
			float loadoutPanelHeight = left.rectTransform.rect.height;
			// With 1920x1080 the loadout panel is 576 wide and 729 tall, centered in the left
			// column.
			SetRectSize(loadoutPanel, (uiWidth / 3f) * 0.9f, uiHeight * 0.675f);
			loadoutPanel.localPosition = new Vector3(0f,0f, 0f);

			// These lookups follow a fixed child path in prefab 19: child 1 is the scroll view,
			// its nested first children lead to the stats Text, and the description InputField is
			// that Text's next sibling.
			loadoutStats = loadoutPanel.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<Text>();
			loadoutDescription = loadoutStats.transform.parent.GetChild(1).gameObject.GetComponent<InputField>();
			loadoutScrollView = loadoutPanel.transform.GetChild(1).gameObject.GetComponent<ScrollRect>();

			// Edits to the description are kept only on variants that are not read-only; stock
			// variants silently ignore them.
			loadoutDescription.onEndEdit.AddListener(delegate (string a) 
			{
				if (diagram.variant != null)
				{
					if (!diagram.variant.readOnly)
					{
						diagram.variant.description = loadoutDescription.text;
					}
				}
			});

			// Bottom
			bottom = CreateImageRect(main.rectTransform);
			// The bar is 90% of the width and one eighth of the height, hung from its bottom pivot
			// at main's bottom edge.
			SetRectSize(bottom.rectTransform, uiWidth * 0.9f, uiHeight * 0.125f);
			bottom.rectTransform.pivot = new Vector2(0.5f, 0f);
			bottom.rectTransform.localPosition = new Vector3(0f, -uiHeight / 2f, 0f);
			bottom.color = Color.clear;
			var bottomHori = bottom.gameObject.AddComponent<HorizontalLayoutGroup>();
			bottomHori.childControlHeight = false;
			bottomHori.childForceExpandHeight = false;
			bottomHori.childForceExpandWidth = false;
			bottomHori.childAlignment = TextAnchor.LowerCenter;
			bottomHori.spacing = 96f;


			// Flexible width with zero preferred width makes the spacer absorb all spare width;
			// see the sibling order traced at the Done button.
			Image spacer = CreateImageRect(bottom.rectTransform);
			spacer.color = Color.clear;
			var spacerLayout = spacer.gameObject.AddComponent<LayoutElement>();
			spacerLayout.flexibleWidth = 1f;
			spacerLayout.preferredWidth = 0f;

			// Computed once from the bar's local space and reused to lift all four tooltip labels
			// above their icons.
			Vector3 tooltipOffset = bottom.rectTransform.TransformVector(new Vector3(0, 64, 0));

			// Declared before any click handler, so each handler's closure can read glows that are
			// assigned only in later blocks.
			Image glow1 = null;
			Image glow2 = null;
			Image glow3 = null;
			Image glowDone = null;

			// Shared scratch state for setupButton: set glowInstance and iconSprite before calling
			// it, then read thisButton right after, before the next call overwrites it.
			Image thisButton = null;
			Image glowInstance = null;
			Sprite iconSprite = null;

			// Puts an icon Image sized to iconSprite inside glowInstance, bottom-pivoted 16 units
			// below the glow's pivot.
			Action setupButton = delegate ()
			{
				thisButton = CreateImageRect(glowInstance.rectTransform);
				thisButton.color = Color.white;
				thisButton.sprite = iconSprite;
				SetRectSize(thisButton.rectTransform, thisButton.sprite.rect.width, thisButton.sprite.rect.height);
				thisButton.rectTransform.pivot = new Vector2(0.5f, 0f);
				thisButton.rectTransform.localPosition = new Vector3(0f, -16f, 0f);
			};


			// Weapon grouping
			{
				// Styles
				glowInstance = CreateImageRect(bottom.rectTransform);
				// Kept as glow3 because glowInstance is overwritten by every later block.
				glow3 = glowInstance;
				glowInstance.color = Color.clear;
				glowInstance.sprite = mainUI.sprite_Mechlab_glow;
				SetRectSizeToSprite(glowInstance);
				iconSprite = mainUI.sprite_Mechlab_Groups_green;
				setupButton();
				Text tLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, "mech_string"), thisButton.transform);
				tLabel.rectTransform.localPosition = Vector3.zero;
				tLabel.text = "Weapon grouping";
				tLabel.alignment = TextAnchor.MiddleCenter;
				tLabel.rectTransform.Translate(tooltipOffset);
				tLabel.raycastTarget = false;
				// Tooltip labels start hidden and are shown only while the pointer is over their
				// icon.
				tLabel.gameObject.SetActive(false);
				var weapSelLayout = glowInstance.gameObject.AddComponent<LayoutElement>();
				weapSelLayout.flexibleWidth = 0f;
				// Preferred width equals the glow sprite's width, so the layout gives each button
				// exactly its glow's width.
				weapSelLayout.preferredWidth = glowInstance.sprite.rect.width;
				Button label1Button = thisButton.gameObject.AddComponent<Button>();
				// A white glow marks the active page and clear ones the rest; glow1 and glow2 are
				// assigned later, which works because the closure reads them at click time.
				label1Button.onClick.AddListener(delegate ()
				{
					page = Page.Groups;
					HideAllStockpileItems();
					glow2.color = Color.clear;
					glow1.color = Color.clear;
					glow3.color = Color.white;
					Sound_Select();
				});
				// SpriteSwap shows the red icon while the button is highlighted, pressed or
				// selected.
				label1Button.transition = Selectable.Transition.SpriteSwap;
				SpriteState sOverviewSprite = new SpriteState();
				sOverviewSprite.highlightedSprite = mainUI.sprite_Mechlab_Groups_red;
				sOverviewSprite.pressedSprite = sOverviewSprite.highlightedSprite;
				sOverviewSprite.selectedSprite = sOverviewSprite.highlightedSprite;
				label1Button.spriteState = sOverviewSprite;

				var loadoutHoverTool = label1Button.gameObject.AddComponent<UIHoverTool>();
				loadoutHoverTool.HoverCommands += delegate ()
				{
					Sound_Rollover();
					tLabel.gameObject.SetActive(true);
				};
				loadoutHoverTool.ExitCommands += delegate ()
				{
					tLabel.gameObject.SetActive(false);
				};
			}
			// Each page block moves its glow to the front, so the last block built ends up
			// leftmost.
			glowInstance.transform.SetAsFirstSibling();

			// Mech Menu
			{
				glow2 = CreateImageRect(bottom.rectTransform);
				glow2.color = Color.clear;
				glow2.sprite = mainUI.sprite_Mechlab_glow;
				SetRectSizeToSprite(glow2);
				iconSprite = mainUI.sprite_Mechlab_mainEdit_green;
				glowInstance = glow2;
				setupButton();
				Text tLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, "mech_string"), thisButton.transform);
				tLabel.rectTransform.localPosition = Vector3.zero;
				tLabel.text = "Customize";
				tLabel.alignment = TextAnchor.MiddleCenter;
				tLabel.rectTransform.Translate(tooltipOffset);
				tLabel.raycastTarget = false;
				tLabel.gameObject.SetActive(false);
				var mechEditLayout = glow2.gameObject.AddComponent<LayoutElement>();
				mechEditLayout.flexibleWidth = 0f;
				mechEditLayout.preferredWidth = glow2.sprite.rect.width;
				Button weapStockpButton = thisButton.gameObject.AddComponent<Button>();
				// Customize opens the Weapons page directly for editable variants; stock ones get
				// a dialog.
				weapStockpButton.onClick.AddListener(delegate ()
				{
					UnityAction editStart = delegate
					{
						page = Page.Weapons;
						glow1.color = Color.clear;
						glow3.color = Color.clear;
						glow2.color = Color.white;
						Sound_Select();
					};

					UnityAction cloneAndEdit = delegate
					{
						CloneAction(diagram, variantsList, editStart);
					};

					UnityAction cancelEditing = delegate { };

					// For a read-only variant, YES passes editStart on to CloneAction and CANCEL
					// does nothing.
					if (!diagram.variant.readOnly)
					{
						editStart();
					}
					else
					{
						MessageBox.QuickDialog("This is a stock mech and cannot be edited. Would you like to copy it?", cloneAndEdit, cancelEditing, "YES", "CANCEL");
					}
				});
				weapStockpButton.transition = Selectable.Transition.SpriteSwap;
				SpriteState sMechEditSprite = new SpriteState();
				sMechEditSprite.pressedSprite = mainUI.sprite_Mechlab_mainEdit_red;
				sMechEditSprite.selectedSprite = sMechEditSprite.pressedSprite;
				sMechEditSprite.highlightedSprite = sMechEditSprite.pressedSprite;
				weapStockpButton.spriteState = sMechEditSprite;

				var MechEditHoverTool = weapStockpButton.gameObject.AddComponent<UIHoverTool>();
				MechEditHoverTool.HoverCommands += delegate ()
				{
					Sound_Rollover();
					tLabel.gameObject.SetActive(true);
				};
				MechEditHoverTool.ExitCommands += delegate ()
				{
					tLabel.gameObject.SetActive(false);
				};
			}
			glow2.transform.SetAsFirstSibling();

			// Chassis and overview
			{
				glow1 = CreateImageRect(bottom.rectTransform);
				glow1.sprite = mainUI.sprite_Mechlab_glow;
				SetRectSizeToSprite(glow1);
				glowInstance = glow1;
				iconSprite = mainUI.sprite_Mechlab_overview_green;
				setupButton();
				Text tLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, "mech_string"), thisButton.transform);
				tLabel.rectTransform.localPosition = Vector3.zero;
				tLabel.text = "Chassis and overview";
				tLabel.alignment = TextAnchor.MiddleCenter;
				tLabel.rectTransform.Translate(tooltipOffset);
				tLabel.raycastTarget = false;
				tLabel.gameObject.SetActive(false);
				var overviewLayout = glow1.gameObject.AddComponent<LayoutElement>();
				overviewLayout.flexibleWidth = 0f;
				overviewLayout.preferredWidth = glow1.sprite.rect.width;
				Button overviewButton = thisButton.gameObject.AddComponent<Button>();
				// Besides switching page and glows, Overview calls OverviewText.
				overviewButton.onClick.AddListener(delegate ()
				{
					page = Page.Overview;
					glow2.color = Color.clear;
					glow3.color = Color.clear;
					glow1.color = Color.white;
					Sound_Select();
					OverviewText();
				});
				overviewButton.transition = Selectable.Transition.SpriteSwap;
				SpriteState overviewSprite = new SpriteState();
				overviewSprite.pressedSprite = mainUI.sprite_Mechlab_overview_red;
				overviewSprite.selectedSprite = overviewSprite.pressedSprite;
				overviewSprite.highlightedSprite = overviewSprite.pressedSprite;
				overviewButton.spriteState = overviewSprite;

				var overviewHoverTool = overviewButton.gameObject.AddComponent<UIHoverTool>();
				overviewHoverTool.HoverCommands += delegate ()
				{
					Sound_Rollover();
					tLabel.gameObject.SetActive(true);
				};
				overviewHoverTool.ExitCommands += delegate ()
				{
					tLabel.gameObject.SetActive(false);
				};
			}
			glow1.transform.SetAsFirstSibling();

			// Done button
			{
				glowDone = CreateImageRect(bottom.rectTransform);
				glowDone.color = Color.clear;
				glowDone.sprite = mainUI.sprite_Mechlab_glow;
				SetRectSizeToSprite(glowDone);
				iconSprite = mainUI.sprite_Mechlab_AcceptGreen;
				glowInstance = glowDone;
				setupButton();
				Text tLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, "mech_string"), thisButton.transform);
				tLabel.rectTransform.localPosition = Vector3.zero;
				tLabel.text = "Done";
				tLabel.alignment = TextAnchor.MiddleCenter;
				tLabel.rectTransform.Translate(tooltipOffset);
				tLabel.raycastTarget = false;
				tLabel.gameObject.SetActive(false);
				var gFLayout = glowDone.gameObject.AddComponent<LayoutElement>();
				gFLayout.flexibleWidth = 0f;
				gFLayout.preferredWidth = glowDone.sprite.rect.width;
				Button cancelButton = thisButton.gameObject.AddComponent<Button>();
				// Done closes the lab only if the open variant has no unsaved changes; otherwise
				// it shows a message and stays. With no variant open it closes.
				cancelButton.onClick.AddListener(delegate ()
				{
					bool safetyLevel1 = true;
					if (diagram.variant != null)
					{
						if (diagram.variant.modified)
						{
							safetyLevel1 = false;
							if (diagram.variant.readOnly)
							{
								MessageBox.QuickMessageBox("You've made some changes to a stock config.\nYou must clone it in order to save it.");
							}
							else
							{
								MessageBox.QuickMessageBox("You've made some unsaved changes to this config...");
							}
						}
					}
					if (safetyLevel1)
					{
						CloseLab();
					}
				});
				cancelButton.transition = Selectable.Transition.SpriteSwap;
				SpriteState sOverviewSprite = new SpriteState();
				sOverviewSprite.highlightedSprite = mainUI.sprite_Mechlab_AcceptRed;
				sOverviewSprite.pressedSprite = sOverviewSprite.highlightedSprite;
				sOverviewSprite.selectedSprite = sOverviewSprite.highlightedSprite;
				cancelButton.spriteState = sOverviewSprite;

				var cancelHoverTool = cancelButton.gameObject.AddComponent<UIHoverTool>();
				cancelHoverTool.HoverCommands += delegate ()
				{
					Sound_Rollover();
					tLabel.gameObject.SetActive(true);
				};
				cancelHoverTool.ExitCommands += delegate ()
				{
					tLabel.gameObject.SetActive(false);
				};
			}
			// Final order of the bar: overview, customize, grouping, spacer, Done; the spacer's
			// flexible width pushes Done to the far right.
			glowDone.transform.SetAsLastSibling();



			// Set/clone/iterator checks
			mainUI.mechLab = this;
			// If a stored variant of the same chassis and name exists, it replaces m, so the
			// diagram opens the dictionary's own instance, which Save and Delete then find by
			// comparing values.
			if (allVariants.TryGetValue(m.chassis, out Dictionary<string, Variant> dictEntries))
			{
				if (dictEntries != null)
				{
					if (m.name != null)
					{
						if (dictEntries.TryGetValue(m.name, out Variant addArgument))
						{
							if (addArgument != m)
							{
								m = addArgument;
							}
						}
					}
				}
			}
			// diagram exists only from here on; handlers above that use it run after the
			// constructor returns.
			diagram = new MechlabLayoutDiagram(m);
			stockpileUI = new MainUI.MechLab.ItemStockpileUI(this);

			// Load-time
			TopLeftInfoUpdate();

			// Empty root that holds the preview lights and camera, parented under main.
			mechPoseStage = new GameObject();
			mechPoseStage.transform.SetParent(main.transform);
			Light lightVis = new GameObject().AddComponent<Light>();
			lightVis.transform.SetParent(mechPoseStage.transform);
			// The light is placed with world-space offsets from where its new GameObject is
			// created: 13 up and 5 toward the camera side.
			lightVis.transform.Translate(0f, 13f, -5f, Space.World);
			lightVis.type = LightType.Point;
			lightVis.range = 28f;
			lightVis.intensity = 2f;

			Light lightVis2 = new GameObject().AddComponent<Light>();
			lightVis2.transform.SetParent(mechPoseStage.transform);
			lightVis2.transform.Translate(0f, 0f, -2f, Space.World);
			lightVis2.type = LightType.Point;
			// The second, lower light keeps Unity's default intensity.
			lightVis2.range = 28f;

			// Prep
			Main.reader.MechMaterialDataSetup();

			// Mech view
			MechVisualUpdate(m.chassis, false);
			// Created under center after the dropdown, so it would draw over it until skinsList is
			// moved to last sibling.
			mechImg = CreateRawImageRect(center.rectTransform);
			// The cast binds to uiWidth before the integer math: 1920 gives 768, 1280 gives 512,
			// 1366 gives 546 after truncation. The image is square.
			int imgWidth = (int)uiWidth * 768 / 1920;
			int imgHeight = imgWidth;
			var rawLayout = mechImg.gameObject.AddComponent<LayoutElement>();
			// Ignored by center's layout, so it stays centered at the pivot.
			rawLayout.ignoreLayout = true;
			mechImg.rectTransform.localPosition = Vector3.zero;
			mechImg.raycastTarget = false;
			SetRectSize(mechImg.rectTransform, imgWidth, imgHeight);

			// The preview texture matches the image size and has a 16-bit depth buffer.
			RenderTexture rend = new RenderTexture(imgWidth, imgHeight, 16);
			mechImg.texture = rend;

			// A dedicated camera draws only into the render texture, so the mech appears in the UI
			// through mechImg.
			Camera rendCamera = new GameObject().AddComponent<Camera>();
			Rect rendRect = new Rect();
			rendRect.width = imgWidth;
			rendRect.height = imgHeight;
			rendCamera.rect = rendRect;
			rendCamera.forceIntoRenderTexture = true;
			rendCamera.targetTexture = rend;
			rendCamera.gameObject.transform.SetParent(mechPoseStage.transform);
			rendCamera.gameObject.transform.localRotation = UnityEngine.Quaternion.identity;
			// Sits 5 up and 15 back from the stage's origin, facing along the stage's forward
			// axis.
			rendCamera.gameObject.transform.localPosition = new Vector3(0f, 5f, -15f);




			// Hoverover info
			{
				// Hover tooltip box: 192 wide and anchored by its top-left corner, so it can be
				// placed at a pointer position.
				info = CreateImageRect(main.rectTransform);
				info.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 192f);
				info.rectTransform.pivot = new Vector2(0f, 1f);
				info.raycastTarget = false;

				var infoTextRect = info.gameObject.AddComponent<VerticalLayoutGroup>();


				infoText = CreateTextRect(font3, info.rectTransform);
				infoText.horizontalOverflow = HorizontalWrapMode.Wrap;
				infoTextRect.childControlWidth = true;
				infoTextRect.childForceExpandWidth = false;
				infoTextRect.childControlHeight = true;
				infoTextRect.childForceExpandHeight = false;
				infoTextRect.padding.left = 4;
				infoTextRect.padding.right = infoTextRect.padding.left;
				infoTextRect.padding.top = infoTextRect.padding.left;
				infoTextRect.padding.bottom = infoTextRect.padding.left;
				infoTextRect.spacing = 4f;
				// The height follows the text's preferred height, so the box grows with longer
				// info text.
				ContentSizeFitter infoSizer = info.gameObject.AddComponent<ContentSizeFitter>();
				infoSizer.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

				// Starts hidden; raycastTarget is off so it never blocks pointer events.
				info.gameObject.SetActive(false);
			}


			// Top z-sorting
			skinsList.transform.SetAsLastSibling();
			ArmorUI_Reset();


			// Default item filter: weapons, energy type.
			displayType = ItemDisplayType.Weapon;
			weaponTypeDisplay = CriticalBlueprint.WeaponType.Energy;
			// Set last; chassis clicks and saves read editingIndex when clicked, so the value is
			// in place before any handler can run.
			editingIndex = preselMech;
		}
	}
}
