/*
 * Builds the mech lab's text summary of the current variant and the stockpile panel that lists
 * parts the player can fit. OverviewText walks the variant's criticals once to tally heat sinks,
 * jump jets, equipment, weapons and ammo, then writes loadout, weight, critical space and
 * missing-part warnings into the lab's text fields. ItemStockpileUI builds a tab grid, a header
 * row and a scroll list with one item per vault blueprint whose date has been reached. Filter tabs
 * change the filters property, whose setter shows or hides each list item; the header buttons
 * reorder items by name or tech. Update shows the panel and updates its items on every page but
 * Layout.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public partial class MainUI : MonoBehaviour 
{
	public partial class MechLab
	{
		/// <summary>
		/// Lazily created and reused by every OverviewText call, which clears it first, so it holds
		/// only the counts from the latest summary.
		/// </summary>
		Dictionary<CriticalBlueprint, int> tempAmmoDisplayDict
		{
			get
			{
				if (_tempAmmoDisplayDict == null) {
					_tempAmmoDisplayDict = new Dictionary<CriticalBlueprint, int>();
				}
				return _tempAmmoDisplayDict;
			}
		}
		/// <summary>
		/// Rebuilds loadoutStats, loadoutDescription, mainStats and errorStats from
		/// diagram.variant, so call it again after any change to the variant's criticals.
		/// </summary>
		internal void OverviewText()
		{
			//Lists the variant's weapons, ammo, equipment
			
			string loadoutText = "";
			string pieceText = "";
			// Starts as null rather than empty, so the later null check can tell whether any
			// equipment line was added; concatenating onto null works in C#.
			string archText = null;
			string engineText = "NONE";

			Critical firstHeatSink = null;
			Critical firstInternal = null;
			Critical firstStructure = null;
			Critical firstCASE = null;

			float heatSinkDissipation = 0;
			int heatSinkCount = 0;
			int coolantCount = 0, jumpJetCount = 0;
			bool foundWeapon = false;
			bool foundArch = false;
			// Clearing here keeps ammo counts from an earlier call from adding to this one.
			tempAmmoDisplayDict.Clear ();

			// Used as the line break plus indent for every sub-item in the weapon, ammo and
			// equipment lists.
			string archNL = "\n\t";
			foreach(Critical c in diagram.variant.criticals)
			{
				// Parts dated after the current game year and non-functional parts are left out of
				// every tally and list below.
				if (Main.year < c.blueprint.date) { continue; }
				if (c.functional == false) { continue; }
				switch(c.blueprint.specificType)
				{
				// Dissipation is summed as the absolute value of customFloat2 across all heat sink
				// criticals, while only the first heat sink's name is shown.
				case CriticalBlueprint.SpecificType.HeatSink:
				{
					if (firstHeatSink == null)
					{firstHeatSink = c;}

					heatSinkDissipation += Mathf.Abs (c.blueprint.customFloat2);
					heatSinkCount++;
				}
				break;
				case CriticalBlueprint.SpecificType.Special:
				{
					coolantCount++;
				}
				break;
				case CriticalBlueprint.SpecificType.JumpJet:
				{
					jumpJetCount++;
				}
				break;
				// If several engine criticals exist, the last one in the list decides the text.
				case CriticalBlueprint.SpecificType.Engine:
				{
					engineText = c.engineRate + " "+ c.blueprint.name;
					if (c.blueprint.tech == CriticalBlueprint.Tech.Clan){engineText += " (Clan)";}
					// Speed is rounded to one decimal by scaling by ten: a run speed of 86.43
					// becomes 864.3, rounds to 864, and shows as 86.4 Kph.
					engineText += ", "+(Mathf.Round(Mech.RunSpeed(c.engineRate, diagram.variant.tonnage)*10)/10).ToString() + " Kph";
				}
				break;
				// Only the first Artemis critical is listed, so several Artemis parts give one
				// equipment line, unlike the types below, which add a line for each critical.
				case CriticalBlueprint.SpecificType.ArtemisFCS:
				{
					if (foundArch == false) {archText = archText + archNL + c.blueprint.name; foundArch = true;}
				} break;
				case CriticalBlueprint.SpecificType.TargetingComputer:
				case CriticalBlueprint.SpecificType.BAP:
				case CriticalBlueprint.SpecificType.ECM:
				case CriticalBlueprint.SpecificType.C3Master:
				case CriticalBlueprint.SpecificType.C3Slave:
				case CriticalBlueprint.SpecificType.MASC:
				case CriticalBlueprint.SpecificType.AMS:
				case CriticalBlueprint.SpecificType.TAG:
				{
					archText = archText + archNL + c.blueprint.name;
				} break;
				case CriticalBlueprint.SpecificType.ModularInternal:
				{
					if (firstInternal == null) { firstInternal = c; }
				} break;
				case CriticalBlueprint.SpecificType.ModularArmor:
				{
					if (firstStructure == null){ firstStructure = c; }
				} break;
				case CriticalBlueprint.SpecificType.CASE:
				{
					if (firstCASE == null) {firstCASE = c;}
				}
				break;
				}

				// This check runs after the switch and independently of it, so a weapon critical
				// also counted above is still listed here.
				if (c.blueprint.mechlabItemType == ItemDisplayType.Weapon)
				{
					// The heading is added once, on the first weapon, and foundWeapon later
					// decides whether the list or a no-weapons line is shown.
					if (foundWeapon == false) { foundWeapon = true; loadoutText += "\nWeapons:"; }
					loadoutText += archNL;

					// A weapon in a part not matched here gets no location prefix, only the tab
					// and name.
					switch (c.mechPart)
					{
					case Critical.MechPart.Head: loadoutText += "H  "; break;
					case Critical.MechPart.TorsoC: loadoutText += "CT"; break;
					case Critical.MechPart.TorsoL: loadoutText += "LT "; break;
					case Critical.MechPart.TorsoR: loadoutText += "RT"; break;
					case Critical.MechPart.ArmL: loadoutText += "LA"; break;
					case Critical.MechPart.ArmR: loadoutText += "RA"; break;
					case Critical.MechPart.LegL: loadoutText += "LL"; break;
					case Critical.MechPart.LegR: loadoutText += "RL"; break;

					}

					loadoutText += "\t";
					if (c.blueprint.tech == CriticalBlueprint.Tech.Clan) { loadoutText += "Clan "; }
					loadoutText += c.blueprint.name;
				}
				// Each ammo critical counts as one unit of its blueprint, so two criticals of the
				// same ammo give a count of 2.
				if (c.blueprint.mechlabItemType == ItemDisplayType.Ammo)
				{
					int key;
					if (tempAmmoDisplayDict.ContainsKey(c.blueprint))
					{
						key = tempAmmoDisplayDict [c.blueprint];
						tempAmmoDisplayDict [c.blueprint] = key + 1;
					} else
					{
						tempAmmoDisplayDict.Add (c.blueprint, 1);
					}
				}
			}

			// The summary lines are built in a fixed order: internals, armor, engine, heat sinks,
			// ammo, equipment, then weapons.
			pieceText = pieceText + "\nInternals\t\t";
			if (firstInternal != null) {pieceText = pieceText + firstInternal.blueprint.name + " structure ("+ firstInternal.weight.ToString() + " Ton)";}
			else {pieceText = pieceText + "NONE";}
			
			pieceText = pieceText + "\nArmor\t\t\t";
			// Armor tonnage comes from the variant, not the critical; with armor but no internal
			// structure the value shows as "???", and with no armor critical the label has no
			// value.
			if (firstStructure != null)
			{
				if (firstInternal != null) {pieceText = pieceText + firstStructure.blueprint.name+ " (" +diagram.variant.armorTons.ToString() + " Ton)";}
				else{pieceText = pieceText + "???";}
			}
			pieceText = pieceText + "\nEngine\t\t\t"+engineText;
			pieceText = pieceText + "\nHeatsinks \t";
			if (firstHeatSink != null) { pieceText = pieceText + heatSinkDissipation.ToString() + "(" + firstHeatSink.blueprint.name + ")"; }
			else { pieceText = pieceText + "NONE"; }

			if (tempAmmoDisplayDict.Values.Count > 0)
			{
				pieceText = pieceText + "\n\nAmmo:";
				foreach (KeyValuePair<CriticalBlueprint, int> kvp in tempAmmoDisplayDict)
				{
					// Rounds are the count times the blueprint's customInt4; for example 2
					// criticals with a customInt4 of 100 show as "2t" and "200 rounds".
					pieceText = pieceText + archNL + kvp.Value + "t \t" + kvp.Key.name + ", "+ kvp.Value*kvp.Key.customInt4 + " rounds";
				}
			}

			//Detail equipment
			bool foundArchMods = false;
			string t = "\t";
			string archModsText = "";

			// Singular and plural wording are chosen apart; zero jump jets adds no line.
			if (jumpJetCount > 1)
			{
				archModsText = archModsText + "\n" + t +jumpJetCount.ToString() + " jumpjets.";
				foundArchMods = true;
			}

			else if (jumpJetCount == 1)
			{
				archModsText = archModsText + "\n" + t + jumpJetCount.ToString() + " jumpjet.";
				foundArchMods = true;
			}

			if (archText != null)
			{
				archModsText += archText;
				foundArchMods = true;
			}

			if (firstCASE != null)
			{
				archModsText = archModsText + "\n" + t+ firstCASE.blueprint.name + " installed.";
				foundArchMods = true;
			}

			// Coolant pods add a line but do not set foundArchMods, so with no other equipment the
			// Equipment heading and this line are not shown.
			if (coolantCount > 0)
			{
				archModsText = archModsText + "\n" +t+ coolantCount + " coolant pods.";
			}

			if (foundArchMods)
			{
				pieceText = pieceText + "\n\nEquipment:" + archModsText+"\n";
			}

			else { pieceText += "\n"; }
			
			// The weapon list is appended last, after the ammo and equipment blocks.
			if (foundWeapon == false)
			{
				pieceText = pieceText + "\nNo weapons installed";
			}
			else
			{
				pieceText = pieceText + loadoutText;
			}
			loadoutStats.text = pieceText+"\n";

			// Both null and an empty description fall back to the placeholder text.
			switch (diagram.variant.description)
			{
			case null:
			case "": loadoutDescription.text = "No description available."; break;
			default: loadoutDescription.text = diagram.variant.description; break;
			}

			float weight = diagram.variant.usedWeight;
			float tons = diagram.variant.tonnage;
			// Free tonnage is the variant's tonnage minus its used weight; a negative result means
			// the variant is overweight.
			float num = tons - weight;

			string mLt = "Mech tonnage: " + diagram.variant.tonnage + " Tons";
			// The weight breakdown is added on every page except Layout.
			if (page != Page.Layout)
			{
				bool gotInternal = false;
				bool gotArmor = false;
				foreach (Critical c in diagram.variant.criticals)
				{
					switch (c.blueprint.specificType)
					{

					case CriticalBlueprint.SpecificType.ModularArmor:
						// Armor weight is taken once from the variant, however many armor
						// criticals there are.
						if (gotArmor == false) { mLt = mLt + "\nArmor weight: "+ diagram.variant.armorTons+" Tons"; gotArmor = true; }
						break;
					case CriticalBlueprint.SpecificType.ModularInternal:
						if (gotInternal == false) { mLt = mLt + "\nInternals weight: "+ c.weight+" Tons"; gotInternal = true; }
						break;
					case CriticalBlueprint.SpecificType.Engine:
						mLt = mLt + "\nEngine weight: " + c.weight + " Tons";
						gotInternal = true;
						break;
					}
				}
			}
			// For example 50 tons with 52.5 used gives -2.5, which turns the text red and shows
			// "Overweight: 2.5 Tons".
			if (num >= 0) { mainStats.color = Color.white; mLt = mLt + "\nAvailable weight: " + num + " Tons"; }
			else { mainStats.color = Color.red; mLt = mLt + "\nOverweight: " + Mathf.Abs(num).ToString() + " Tons";  }

			int crits = diagram.variant.freeCriticalSpace;
			bool irregularCrits = diagram.variant.irregularCriticals;
			// The free criticals line is shown only when the count is not negative and no item
			// overflows its slots.
			if (crits >= 0 && irregularCrits == false)
			{
				mLt = mLt + "\n" + diagram.variant.freeCriticalSpace + " criticals free";
			}
			mainStats.text = mLt;
			
			// err starts null, and each missing core part appends a new line, so the text can
			// begin with a line break when there is no overflow message; with no problems the
			// error field is set to null.
			string err = null;
			
			if (irregularCrits) { err = "Item overflow: check criticals"; }
			if (diagram.variant.lifeSupport == null) { err += "\nLife support not installed"; }
			if (diagram.variant.cockpit == null) { err += "\nCockpit not installed";}
			if (diagram.variant.sensors == null) { err += "\nSensors not installed";}
			if (diagram.variant.engine == null) { err += "\nEngine not installed";}
			if (diagram.variant.gyro == null) { err += "\nGyro not installed";}
			errorStats.text = err;
		}		

		/// <summary>
		/// Builds a transparent 24-unit-high header row under main with five labels; the stockpile
		/// constructor finds the Item and Tech labels by their GameObject names to attach sort
		/// buttons, so renaming them stops those buttons from being added.
		/// </summary>
		public static Image ColumnLabels(Image main, string lblFont = "wepstring_green")
		{
			Image parent = CreateImageRect(main.rectTransform);
			parent.color = Color.clear;

			LayoutElement le = parent.gameObject.AddComponent<LayoutElement> ();
			le.flexibleHeight = 0f;
			le.preferredHeight = 24f;

			// With childForceExpandWidth off, only the Item label's flexible width takes up spare
			// space, while the other four keep their fixed preferred widths.
			HorizontalLayoutGroup hl = parent.gameObject.AddComponent<HorizontalLayoutGroup> ();
			hl.childForceExpandWidth = false;
			hl.padding.left = 24;
			hl.padding.right = 24;

			//Headings
			ZFont smallGreen = ZFont.GetByName (mainUI.fonts, lblFont);
			float size = 32f;

			// Each label's text is copied from its GameObject name, so the heading and the lookup
			// name are the same string.
			Text item = CreateTextRect (smallGreen, parent.rectTransform);
			item.gameObject.name = "Item";
			item.text = item.gameObject.name;
			item.alignment = TextAnchor.MiddleLeft;
			LayoutElement le0 = item.gameObject.AddComponent<LayoutElement> ();
			le0.flexibleWidth = 1f;

			Text tech = CreateTextRect (smallGreen, parent.rectTransform);
			tech.gameObject.name = "Tech";
			tech.text = tech.gameObject.name;
			tech.alignment = TextAnchor.MiddleRight;
			LayoutElement le1 = tech.gameObject.AddComponent<LayoutElement>();
			le1.flexibleWidth = 0f;
			le1.preferredWidth = size;

			Text qty = CreateTextRect (smallGreen, parent.rectTransform);
			qty.gameObject.name = "Qty";
			qty.text = qty.gameObject.name;
			qty.alignment = TextAnchor.MiddleRight;
			LayoutElement le2 = qty.gameObject.AddComponent<LayoutElement>();
			le2.flexibleWidth = 0f;
			le2.preferredWidth = size;

			Text tons = CreateTextRect (smallGreen, parent.rectTransform);
			tons.gameObject.name = "Tons";
			tons.text = tons.gameObject.name;
			tons.alignment = TextAnchor.MiddleRight;
			LayoutElement le3 = tons.gameObject.AddComponent<LayoutElement>();
			le3.flexibleWidth = 0f;
			le3.preferredWidth = size;

			Text crit = CreateTextRect (smallGreen, parent.rectTransform);
			crit.gameObject.name = "Crit";
			crit.text = crit.gameObject.name;
			crit.alignment = TextAnchor.MiddleRight;
			LayoutElement le4 = crit.gameObject.AddComponent<LayoutElement>();
			le4.flexibleWidth = 0f;
			le4.preferredWidth = size;

			return parent;
		}

		/// <summary>
		/// Computed once when the class is initialised, at the same 70 percent of uiHeight that the
		/// stockpile constructor uses for its panel height.
		/// </summary>
		public static float panelAverageTallest = uiHeight * 0.7f;


		/// <summary>
		/// Owns the stockpile panel: its UI objects, the list item for each blueprint and the
		/// current filter state, which together decide which items are visible.
		/// </summary>
		public class ItemStockpileUI
		{
			public Image main;
			public Image listColumnLabels;

			public MechLab mechLab;
			List<CriticalLabItem> _items;
			/// <summary>
			/// Created lazily so it is never null, even when the constructor returns early for a
			/// null MechLab.
			/// </summary>
			public List<CriticalLabItem> items
			{
				get
				{
					if (_items == null)
					{
						_items = new List<CriticalLabItem>();
					}
					return _items;
				}
			}

			public Image tabs;
			public Image vault;
			public ScrollRect vanilla;
			public Image vanContent;

			/// <summary>
			/// Holds the tech value the Tech header button last sorted by, and is advanced one step
			/// per click.
			/// </summary>
			CriticalBlueprint.Tech lastTekSort;

			//Filters for vault
			private CriticalBlueprint.Filter _filters;
			/// <summary>
			/// Setting a new value walks every item and shows or hides it; setting the same value
			/// does nothing, so its visibility is left as it was.
			/// </summary>
			public CriticalBlueprint.Filter filters
			{
				get { return _filters; }
				set
				{
					if (value != _filters)
					{
						//Do a filtered toggle
						foreach (CriticalLabItem c in items)
						{
							CriticalBlueprint b1 = c.blueprint;
							if (b1 != null)
							{
								// A value that includes Armor is narrowed to Armor alone and
								// switches the lab to armor display; any other value switches it
								// to weapon display.
								if ((value & CriticalBlueprint.Filter.Armor) != 0)
								{
									value = CriticalBlueprint.Filter.Armor;
									mechLab.displayType = MechLab.ItemDisplayType.Armor;
								}

								else { mechLab.displayType = MechLab.ItemDisplayType.Weapon; }
								// An item is a candidate only when every bit of its own filter is
								// in the new value and its filter is not None; for example an item
								// filtered as Energy matches a value of Energy or Ballistic.
								if ((b1.filter | value) == value && b1.filter != CriticalBlueprint.Filter.None)
								{
									bool isAmmo = false;
									bool isAvailable = true;
									// Ammo candidates stay hidden unless some weapon critical on
									// the current variant lists that ammo blueprint in
									// ammoTypesUsed.
									switch (c.blueprint.specificType)
									{
									case CriticalBlueprint.SpecificType.BallisticAmmo:
									case CriticalBlueprint.SpecificType.MissileAmmo:
									case CriticalBlueprint.SpecificType.PlasmaAmmo:
										{
											isAmmo = true;
											isAvailable = false;
											foreach (Critical cr in mechLab.diagram.variant.criticals)
											{
												switch (cr.blueprint.criticalType)
												{
												case CriticalBlueprint.CriticalType.Weapon:
													{
														if (cr.blueprint.canSometimesUseAmmo == true)
														{
															if (cr.blueprint.ammoTypesUsed != null)
															{
																foreach (CriticalBlueprint c2 in cr.blueprint.ammoTypesUsed)
																{
																	if (c2 == c.blueprint) { isAvailable = true; break; }
																}
															}
														}
													}
													break;
												}
												// Stops the search over the variant once a matching
												// weapon has been found.
												if (isAvailable) { break; }
											}

										} break;
									}

									if (isAmmo == false || (isAmmo && isAvailable))
									{
										c.main.gameObject.SetActive(true);
									}
									else
									{
										c.main.gameObject.SetActive(false);
									}
								}
								else
								{
									//Skip this one
									c.main.gameObject.SetActive(false);
								}
							}
						}

						// The stored value is the possibly narrowed one, so an Armor combination
						// is kept as Armor only.
						_filters = value;
						
					}
				}
			}

			/// <summary>
			/// Base width of one critical slot and the gap between slots, used to size items that
			/// span several criticals.
			/// </summary>
			public float itemSize = 16;
			public float itemSpacing = 2f;

			public ItemStockpileUI(MechLab ml)
			{
				// A null lab leaves the panel unbuilt, and main stays null.
				if (ml == null) { return; }
				mechLab = ml;

				// The panel is 70 percent of the UI height and 90 percent of a third of its width,
				// anchored at its top-right corner.
				float panelHeight = uiHeight * 0.7f;
				float panelWidth = uiWidth / 3f* 0.9f;

				//Create a UI
				main = CreateImageRect(mechLab.right.transform);
				SetRectSize(main.rectTransform, panelWidth, panelHeight);
				main.rectTransform.pivot = new Vector2(1f, 1f);
				main.rectTransform.localPosition = new Vector3(0, panelHeight / 2, 0);
				main.color = Color.clear;

				VerticalLayoutGroup layout = main.gameObject.AddComponent<VerticalLayoutGroup>();
				layout.childForceExpandHeight = false;

				//Tabs
				RectTransform tabGrid = CreateEmptyRect(main.rectTransform);
				// Cell width is the panel width less the 24-unit padding on each side, split by
				// four, so each row holds four tabs.
				GridLayoutGroup layoutTab = tabGrid.gameObject.AddComponent<GridLayoutGroup>();
				int tw_ = 24;
				layoutTab.cellSize = new Vector2((panelWidth - (tw_*2)) / 4, 16);
				layoutTab.padding.left = tw_;
				layoutTab.padding.right = tw_ ;

				ZFont smallYellow = ZFont.GetByName(mainUI.fonts, "wepstring_yellow");

				//Energy, ballistic, missile, plasma -> weapons
				//Ammo -> ammo
				//Weapon buttons
				string specificName = "Ammo";
				// The twelve tabs fill three rows, with the first tab of each row aligned left and
				// the last aligned right.
				CreateFilterTab(CriticalBlueprint.Filter.Energy, smallYellow, tabGrid, null, TextAnchor.MiddleLeft);
				CreateFilterTab(CriticalBlueprint.Filter.Ballistic, smallYellow, tabGrid);
				CreateFilterTab(CriticalBlueprint.Filter.Missile, smallYellow, tabGrid);
				CreateFilterTab(CriticalBlueprint.Filter.Plasma, smallYellow, tabGrid, null, TextAnchor.MiddleRight);

				//Ammo tabs
				CreateFilterTab(CriticalBlueprint.Filter.Engine, smallYellow, tabGrid, null, TextAnchor.MiddleLeft);
				CreateFilterTab(CriticalBlueprint.Filter.BallisticAmmo, smallYellow, tabGrid, specificName);
				CreateFilterTab(CriticalBlueprint.Filter.MissileAmmo, smallYellow, tabGrid, specificName);
				CreateFilterTab(CriticalBlueprint.Filter.PlasmaAmmo, smallYellow, tabGrid, specificName, TextAnchor.MiddleRight);

				//Equipment panel
				CreateFilterTab(CriticalBlueprint.Filter.Gyro, smallYellow, tabGrid, null, TextAnchor.MiddleLeft);
				CreateFilterTab(CriticalBlueprint.Filter.Equipment, smallYellow, tabGrid, null);
				CreateFilterTab(CriticalBlueprint.Filter.Structural, smallYellow, tabGrid);
				CreateFilterTab(CriticalBlueprint.Filter.Armor, smallYellow, tabGrid, null, TextAnchor.MiddleRight);

				//Main scroll list
				listColumnLabels = ColumnLabels(main);
				// Clicking the Item heading sorts the visible order by name.
				Transform itemButton = Main.FindByName(listColumnLabels.transform, "Item");
				if (itemButton != null)
				{
					Button columnbutton = itemButton.gameObject.AddComponent<Button>();
					columnbutton.onClick.AddListener(delegate {
						//Generate a new sorted list, with the sort method the comparer
						SortedList<string, List<CriticalLabItem>> newList = new SortedList<string, List<CriticalLabItem>>();
						foreach (CriticalLabItem cli in items)
						{
							List<CriticalLabItem> newListItem = null;
							// Items are grouped by componentName in a SortedList, so items sharing
							// a name are kept together in their list order.
							if (newList.TryGetValue(cli.componentName, out newListItem) == false)
							{
								//We don't have an item here
								newListItem = new List<CriticalLabItem>();
							}

							newListItem.Add(cli);
							if (newList.ContainsKey(cli.componentName) == false)
							{
								newList.Add(cli.componentName, newListItem);
							}
						}

						// Moving each item to the end in ascending key order leaves the children
						// sorted by name from top to bottom.
						foreach (KeyValuePair<string, List<CriticalLabItem>> kvp in newList)
						{
							foreach (CriticalLabItem cli in kvp.Value)
							{
								cli.main.rectTransform.SetAsLastSibling();
							}
						}

						UISoundPlayback(UIaudio, mechlab_move.clip);
					});
				}

				Transform tekButton = Main.FindByName(listColumnLabels.transform, "Tech");
				if (tekButton != null)
				{
					Button columnbutton = tekButton.gameObject.AddComponent<Button>();
					// Each click advances through Both, Sphere and Clan, then moves items of the
					// chosen tech to the top; since each is moved to first in turn, the matched
					// items end up in reverse list order.
					columnbutton.onClick.AddListener(delegate {

						//Clicking tech button cycles between 3 priorities
						switch (lastTekSort)
						{
						case CriticalBlueprint.Tech.Both:
						lastTekSort = CriticalBlueprint.Tech.Sphere;
							break;
						case CriticalBlueprint.Tech.Sphere:
						lastTekSort = CriticalBlueprint.Tech.Clan;
							break;
						case CriticalBlueprint.Tech.Clan:
						lastTekSort = CriticalBlueprint.Tech.Both;
							break;
						}


						foreach (CriticalLabItem cli in items)
						{
							if (cli.blueprint.tech == lastTekSort) { cli.main.rectTransform.SetAsFirstSibling(); }
						}
						UISoundPlayback(UIaudio, mechlab_move.clip);
					});
				}

				//Main scroll list
				vanilla = mainUI.NewScrollRect();
				// The scroll rect is parented without keeping world position, then given the same
				// size as the panel.
				vanilla.transform.SetParent(main.rectTransform, false);
				(vanilla.transform as RectTransform).pivot = new Vector2(0f, 0.5f);
				SetRectSize(vanilla.transform as RectTransform, uiWidth / 3f * 0.9f, uiHeight * 0.7f);
				(vanilla.gameObject.GetComponent<RectTransform>()).pivot = new Vector2(1f, 0.5f);
				vanilla.transform.localPosition = Vector3.zero;

				//Remove the backplate
				vanilla.gameObject.GetComponent<Image>().color = Color.clear;

				vanilla.verticalScrollbar.image.sprite = mainUI.mLabContainer3;

				//Set the colour to clear
				vanilla.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;

				LayoutElement le = vanilla.gameObject.AddComponent<LayoutElement>();
				le.flexibleHeight = 1;

				vanContent = CreateImageRect(vanilla.content);

				vanilla.content.gameObject.AddComponent<VerticalLayoutGroup>();
				// The content grows to its children's preferred height, which lets the list scroll
				// once the items exceed the view.
				ContentSizeFitter csf_ = vanilla.content.gameObject.AddComponent<ContentSizeFitter>();
				csf_.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
				csf_.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

				vanContent.color = Color.clear;
				vanContent.raycastTarget = false;

				// Items are placed in this inner container, and raycastTarget is turned off on its
				// image so it does not take clicks meant for the items.
				VerticalLayoutGroup listContent = vanContent.gameObject.AddComponent<VerticalLayoutGroup>();
				listContent.padding.right = 24;
				listContent.padding.left = 24;
				listContent.spacing = 2;
				// With height control off, the layout keeps each item's own height.
				listContent.childControlHeight = false;

				//Fill it
				foreach (KeyValuePair<int, CriticalBlueprint> kvp in Main.vault.stockpile)
				{
					// Blueprints dated after the current game year are skipped and get no list
					// item.
					bool fitsInList = true;

					//Year check
					if (Main.year < kvp.Value.date) { continue; }

					if (fitsInList)
					{
						float itemSlotWidth = itemSize;

						int critSpan = kvp.Value.critsTotal;
						if (critSpan > 1)
						{
							// Items spanning several criticals widen by one slot plus one gap per
							// extra critical: a 3-critical item is 16 + 2 × 16 + 2 × 2 = 52 wide.
							itemSlotWidth += (itemSize * (critSpan - 1)) + (itemSpacing * (critSpan - 1));
						}
						// The last argument marks items that span more than one critical.
						CriticalLabItem cs = new CriticalLabItem(kvp.Value, vanContent.rectTransform, new CriticalLabItem.ItemTabSizes(itemSize, itemSlotWidth, itemSpacing), CriticalLabItem.Storage.Stockpile, critSpan > 1);
						items.Add(cs);
					}
				}
			}

			/// <summary>
			/// Adds one clickable label to the tab grid; its click handler computes the new filter
			/// set, recolours the tabs, white for active and the font's yellow for inactive, and
			/// assigns filters so the setter refreshes the list.
			/// </summary>
			void CreateFilterTab(CriticalBlueprint.Filter clickedFilter, ZFont smallYellow, RectTransform grid, string specificName = null, TextAnchor allignment = TextAnchor.MiddleCenter)
			{
				Text itemText = CreateTextRect(smallYellow, grid);
				itemText.text = clickedFilter.ToString();
				Button button = itemText.gameObject.AddComponent<Button>();
				button.onClick.AddListener(delegate {

					// Either left Ctrl or left Shift counts as the modifier that adds or removes
					// tabs instead of replacing the selection.
					bool isCtrlDown = Keyboard.current[Key.LeftCtrl].isPressed || Keyboard.current[Key.LeftShift].isPressed;

					// Clicking Armor when it is not already active resets every tab to the
					// inactive colour first.
					if (clickedFilter is CriticalBlueprint.Filter.Armor)
					{
						if ((filters & clickedFilter) != 0) {

							//Do nothing, both it and armor ticked
						}
						else
						{
							foreach (Transform t in grid.transform)
							{
								Text text_ = t.gameObject.GetComponent<Text>();
								if (text_ != null)
								{
									text_.color = smallYellow.color;
								}
							}
						}
					}

					//Ctrl to extend the filters toggled
					//Add the filter to enable the list to be independ the main filter
					if (clickedFilter != CriticalBlueprint.Filter.Armor )
					{
						// Clicking an active tab that is not the only active one removes it when
						// the modifier is held; without the modifier nothing changes.
						if ((filters & clickedFilter) != 0 && (filters != clickedFilter))
						{
							if (isCtrlDown == true)
							{
								filters &= ~clickedFilter;
								
								//Disable text
								itemText.color = smallYellow.color;

							}
						}
						else
						{
							CriticalBlueprint.Filter amendedFilter = filters;
							// When Armor alone is active, any weapon or equipment tab starts a
							// fresh selection, since Armor cannot be combined with other filters.
							if (amendedFilter == CriticalBlueprint.Filter.Armor)
							{
								foreach (Transform t in grid.transform)
								{
									Text text_ = t.gameObject.GetComponent<Text>();
									if (text_ != null)
									{
										text_.color = smallYellow.color;
									}
								}

								amendedFilter = CriticalBlueprint.Filter.None;
							}

							// With the modifier the tab is added to the set; without it the tab
							// becomes the only active one.
							if (isCtrlDown)
							{
								amendedFilter |= clickedFilter;
							}
							else
							{
								foreach (Transform t in grid.transform)
								{
									Text text_ = t.gameObject.GetComponent<Text>();
									if (text_ != null)
									{
										text_.color = smallYellow.color;
									}
								}
								amendedFilter = clickedFilter;
							}
							itemText.color = Color.white;

							// Assigning through the property runs the setter's show and hide pass.
							filters = amendedFilter;
						}
					}
					else
					{
						// Clicking Armor while it is active changes nothing.
						if ((filters & clickedFilter) != 0)
						{
							

						}
						//Armor filter. Do not show any weapon
						else
						{
							// Adding Armor with the modifier still leaves Armor alone, because the
							// setter narrows any value that includes Armor.
							if (isCtrlDown)
							{
								filters |= clickedFilter;
							}
							else
							{
								foreach (Transform t in grid.transform)
								{
									Text text_ = t.gameObject.GetComponent<Text>();
									if (text_ != null)
									{
										text_.color = smallYellow.color;
									}
								}
								filters = clickedFilter;
							}
							itemText.color = Color.white;

						}
					}

					UISoundPlayback(UIaudio, mechlab_move.clip);
				});
				
				// The label first shows the filter's enum name and is replaced here when a
				// specific name is given, as for the three ammo tabs.
				if (specificName != null) { itemText.text = specificName; }
				itemText.alignment = allignment;
			}
			/// <summary>
			/// Call once per frame: the stockpile is shown and its items updated on every page but
			/// Layout, and hidden there.
			/// </summary>
			public void Update()
			{
				bool filterLab = true;
				// With no lab on mainUI the panel stays visible.
				if (mainUI.mechLab != null) { filterLab = mainUI.mechLab.page != MechLab.Page.Layout; }
				
				if (filterLab)
				{
					main.gameObject.SetActive(true);

					foreach (CriticalLabItem cs in items)
					{
						cs.Update();
					}
				}
				else
				{
					//Disable the stockpile
					main.gameObject.SetActive(false);
				}
				
			}
		}
	}
}
