/*
 * Builds one row of the mech lab's item list and wires its click and hover behaviour. The
 * constructor instantiates the item tab prefab and fills its name, tech, quantity, tonnage and
 * criticals columns. An installed engine on the centre torso gets a wider block instead, with rate
 * arrows, walking and running speeds, a warning line and a separate "Remove engine" button. One
 * click handler does two jobs, chosen by the storage value: for an installed critical it relocates
 * or removes the part, and for a stockpile item it tries to install it into the diagram's variant.
 * Both paths play sounds and then refresh the mech lab overview.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public partial class MainUI : MonoBehaviour
{
    public partial class CriticalLabItem {
        public CriticalLabItem(object c, object pnl, ItemTabSizes tabSize, Storage fromStorage, bool allowFatCritical = true) {
			storage = fromStorage;
			fatCritical = allowFatCritical;
            parentContainer = pnl;
            minMaxHeight = tabSize;
            // Index 15 of the prefab list is the item tab. The code relies on its children by
            // position: child 0 is the name label, and children 1 to 4 are the tech, quantity,
            // tonnage and criticals texts.
            main = GameObject.Instantiate(mainUI.prefabs[15]/*Item tab prefab*/, parentContainerRect).GetComponent<Image>();
			main.transform.localScale = Vector3.one;
            tek = main.transform.GetChild(1).GetComponent<Text>();
            qty = main.transform.GetChild(2).GetComponent<Text>();
            ton = main.transform.GetChild(3).GetComponent<Text>();
            crt = main.transform.GetChild(4).GetComponent<Text>();
            // The same height value is used for both width and height here; the row's real width
            // comes from its layout group.
            SetRectSize(main.rectTransform, height, height);
            component = c;
            main.type = Image.Type.Sliced;
            main.color = new Color(0.125f, 0.125f, 0.125f, 1f);
            HorizontalLayoutGroup horizLayout = main.gameObject.GetComponent<HorizontalLayoutGroup>();
            // Fat rows get 4 pixels of padding on every side. Thin rows keep horizontal padding
            // only, so they stay as tall as their text.
            if(fAllowFatCriticals) {
                horizLayout.padding = new RectOffset(4, 4, 4, 4);
            } else {
                horizLayout.padding = new RectOffset(4, 4, 0, 0);
            }
            ZFont useFont = mainUI.stdGreenFont;

            string namePrefix = "";
            // Heatsinks tied to the engine (stored, foul or extra) get an "Engine " prefix on
            // their name. Only stored ones are drawn in the gray font.
            if (critical != null) {
				if (critical.engineStoredHeatsink || critical.foulEngineHeatSink || critical.extraEngineHeatsink) {
					if (critical.engineStoredHeatsink) {
						useFont = mainUI.stdGrayFont;
					}
					namePrefix = "Engine ";
				}
			}
			// This is the shared preferred width for the four right-hand columns (tech, quantity,
			// tonnage, criticals).
			int minMaxWidth = 32;
            textColorGreen = mainUI.stdGreenFont.color;
            textColorGray = mainUI.stdGrayFont.color;
            textColorYellow = mainUI.stdYellowFont.color;
			// Set whenever the row is not an installed engine on the centre torso. It makes the
			// row fall back to the plain name label below.
			bool blowThrough = false;
			if (storage == Storage.Installed) {
				Critical.MechPart tabPanel = panel.part;
				switch (tabPanel) {
					case Critical.MechPart.TorsoC:
					CriticalBlueprint.SpecificType specificType = blueprint.specificType;
					switch (specificType) {
						case CriticalBlueprint.SpecificType.Engine:
						// This invisible, non-raycast container takes all spare width in the row's
						// horizontal layout. It stacks the engine's name, rate, speed, warning and
						// remove lines vertically.
						Image wideTabMaker = CreateImageRect(main.rectTransform);
                        wideTabMaker.color = Color.clear;
                        wideTabMaker.raycastTarget = false;
                        LayoutElement tabEle = wideTabMaker.gameObject.AddComponent<LayoutElement>();
						tabEle.flexibleWidth = 1f;
                        tabEle.preferredWidth = 0f;
                        VerticalLayoutGroup containerSize = wideTabMaker.gameObject.AddComponent<VerticalLayoutGroup>();
                        containerSize.childForceExpandHeight = false;
						// The prefab's own name label is moved into the stacked block. Without
						// this the name would stay in the horizontal row next to the block.
						label = main.transform.GetChild(0).GetComponent<Text>();
						label.transform.SetParent(wideTabMaker.rectTransform, false);
						label.text = namePrefix + componentName;
                        // Both speed texts are created here, before the rate buttons, so the
                        // button handlers below can update them. They are moved into their own
                        // lines further down.
                        Text runKph = CreateTextRect(useFont, wideTabMaker.rectTransform);
                        Text walkKph = CreateTextRect(useFont, wideTabMaker.rectTransform);
						{
							Image spacer3 = CreateImageRect(wideTabMaker.rectTransform);
							spacer3.color = Color.clear;
							spacer3.raycastTarget = false;
							LayoutElement space3 = spacer3.gameObject.AddComponent<LayoutElement>();
							space3.flexibleHeight = 1f;
							HorizontalLayoutGroup ratePadding = spacer3.gameObject.AddComponent<HorizontalLayoutGroup>();
							ratePadding.childForceExpandHeight = false;
							ratePadding.childForceExpandWidth = false;
							ratePadding.childControlHeight = false;
							ratePadding.childAlignment = TextAnchor.MiddleLeft;
							Text rateTitle = CreateTextRect(useFont, spacer3.rectTransform);
							rateTitle.raycastTarget = true;
							rateTitle.text = "Rate:";
							LayoutElement rt1 = rateTitle.gameObject.AddComponent<LayoutElement>();
							rt1.flexibleWidth = 1f;
							rt1.preferredWidth = 0f;
							Text rateText = CreateTextRect(useFont, spacer3.rectTransform);
							rateText.raycastTarget = true;
							rateText.text = critical.engineRate.ToString();
							rateText.alignment = TextAnchor.MiddleCenter;
							LayoutElement rt = rateText.gameObject.AddComponent<LayoutElement>();
							rt.flexibleWidth = 0f;
							rt.preferredWidth = 48f;
							Image rateL = CreateImageRect(spacer3.rectTransform);
							rateL.sprite = mainUI.sprite_lab_togglel_green;
							SetRectSize(rateL.rectTransform, 5f, 9f);
							LayoutElement rl = rateL.gameObject.AddComponent<LayoutElement>();
							rl.flexibleWidth = 0f;
							rl.preferredWidth = 5f;
							Button lrl = rateL.gameObject.AddComponent<Button>();
							// The left arrow lowers the engine rate by 5 but never below 10: 15
							// becomes 10, and 10 stays 10. When no gyro is installed the rate is
							// left unchanged and the warning line says so. In every case the rate
							// text and both speeds are redrawn from the mech's engine rate and
							// tonnage.
							lrl.onClick.AddListener(delegate {
								if (critical.ownerVariant.gyro != null) {
									if (critical.engineRate > 10) {
										critical.engineRate -= 5;
									}
									if(microWarning != null) {
										microWarning.text = "";
									}
								} else {
									if(microWarning != null) {
										microWarning.text = "Gyro not installed!";
									}
								}
								mechLab.OverviewText();
								rateText.text = critical.engineRate.ToString();
								runKph.text = Mech.RunSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
								walkKph.text = Mech.WalkSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
							});
							Image rateR = CreateImageRect(spacer3.rectTransform);
							rateR.sprite = mainUI.sprite_lab_toggler_green;
							SetRectSize(rateR.rectTransform, 5f, 9f);
							LayoutElement rr = rateR.gameObject.AddComponent<LayoutElement>();
							rr.flexibleWidth = 0f;
							rr.preferredWidth = 5f;
							Button lrr = rateR.gameObject.AddComponent<Button>();
							// The right arrow raises the rate by 5 but never above 500: 495
							// becomes 500, and 500 stays 500. It has the same gyro check and
							// redraw as the left arrow, but it refreshes the overview after the
							// texts rather than before.
							lrr.onClick.AddListener(delegate {
								if (critical.ownerVariant.gyro != null) {
									if (critical.engineRate < 500) {
										critical.engineRate += 5;
									}
									if(microWarning != null) {
										microWarning.text = "";
									}
								} else {
									if(microWarning != null) {
										microWarning.text = "Gyro not installed!";
									}
								}
								rateText.text = critical.engineRate.ToString();
								runKph.text = Mech.RunSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
								walkKph.text = Mech.WalkSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
								mechLab.OverviewText();
							});
							// Creation order was title, rate, left arrow, right arrow. These two
							// moves make it title, left arrow, rate, right arrow, so the value
							// sits between its arrows. The spacer added next ends up last.
							rateText.rectTransform.SetAsLastSibling();
							rateR.rectTransform.SetAsLastSibling();
							Image spacer7 = CreateImageRect(spacer3.rectTransform);
							spacer7.color = Color.clear;
							SetRectSize(spacer7.rectTransform, 10f, 9f);
							LayoutElement space7 = spacer7.gameObject.AddComponent<LayoutElement>();
							space7.flexibleWidth = 0f;
							space7.preferredWidth = 10f;
						}
						// The walking line uses the same pattern as the rate line. A
						// flexible-width title pushes a fixed 58-pixel value, followed by a
						// 10-pixel spacer, to the right.
						Image spacer2 = CreateImageRect(wideTabMaker.rectTransform);
                        spacer2.color = Color.clear;
                        spacer2.raycastTarget = false;
						LayoutElement space2 = spacer2.gameObject.AddComponent<LayoutElement>();
						space2.flexibleHeight = 1f;
						HorizontalLayoutGroup groupPadding = spacer2.gameObject.AddComponent<HorizontalLayoutGroup>();
						groupPadding.childForceExpandHeight = false;
                        groupPadding.childForceExpandWidth = false;
                        groupPadding.childControlHeight = false;
                        groupPadding.childAlignment = TextAnchor.MiddleLeft;
                        Text txtWalkKph = CreateTextRect(useFont, spacer2.rectTransform);
						txtWalkKph.raycastTarget = true;
						txtWalkKph.text = "Walking Km/h:";
                        LayoutElement wk = txtWalkKph.gameObject.AddComponent<LayoutElement>();
                        wk.flexibleWidth = 1f;
						wk.preferredWidth = 0f;
						// The speed text created earlier is moved here. SetAsLastSibling then
						// places it after its title.
						walkKph.rectTransform.SetParent(spacer2.rectTransform);
						walkKph.raycastTarget = true;
						walkKph.text = Mech.WalkSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
						walkKph.alignment = TextAnchor.MiddleCenter;
                        LayoutElement dh = walkKph.gameObject.AddComponent<LayoutElement>();
						dh.flexibleWidth = 0f;
						dh.preferredWidth = 58f;
						walkKph.rectTransform.SetAsLastSibling();
						Image spacer4 = CreateImageRect(spacer2.rectTransform);
						spacer4.color = Color.clear;
						SetRectSize(spacer4.rectTransform, 10f, 9f);
						LayoutElement space4 = spacer4.gameObject.AddComponent<LayoutElement>();
						space4.flexibleWidth = 0f;
						space4.preferredWidth = 10f;
						// The running line is built the same way as the walking line.
						Image spacer1 = CreateImageRect(wideTabMaker.rectTransform);
                        spacer1.color = Color.clear;
                        spacer1.raycastTarget = false;
						LayoutElement space1 = spacer1.gameObject.AddComponent<LayoutElement>();
						space1.flexibleHeight = 1f;
						HorizontalLayoutGroup spacer2Padding = spacer1.gameObject.AddComponent<HorizontalLayoutGroup>();
						spacer2Padding.childForceExpandHeight = false;
						spacer2Padding.childForceExpandWidth = false;
						spacer2Padding.childControlHeight = false;
						spacer2Padding.childAlignment = TextAnchor.MiddleLeft;
						Text txtRunKph = CreateTextRect(useFont, spacer1.rectTransform);
						txtRunKph.raycastTarget = true;
						txtRunKph.text = "Running Km/h:";
						LayoutElement ck = txtRunKph.gameObject.AddComponent<LayoutElement>();
						ck.flexibleWidth = 1f;
						ck.preferredWidth = 0f;
						runKph.rectTransform.SetParent(spacer1.rectTransform);
						runKph.raycastTarget = true;
						runKph.text = Mech.RunSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
						runKph.alignment = TextAnchor.MiddleCenter;
						LayoutElement dc = runKph.gameObject.AddComponent<LayoutElement>();
						dc.flexibleWidth = 0f;
						dc.preferredWidth = 58f;
						runKph.rectTransform.SetAsLastSibling();
						Image spacer8 = CreateImageRect(spacer1.rectTransform);
						spacer8.color = Color.clear;
						SetRectSize(spacer8.rectTransform, 10f, 9f);
						LayoutElement space8 = spacer8.gameObject.AddComponent<LayoutElement>();
						space8.flexibleWidth = 0f;
						space8.preferredWidth = 10f;
						// This red line is blank at first. Only the rate arrows write to it, and
						// they check it for null first.
						microWarning = CreateTextRect(mainUI.stdRedFont, wideTabMaker.rectTransform);
						microWarning.text = "";
						microWarning.alignment = TextAnchor.MiddleCenter;
						LayoutElement ml = microWarning.gameObject.AddComponent<LayoutElement>();
						ml.flexibleHeight = 0f;
						ml.preferredHeight = 24f;
						// This yellow text becomes the click target for removing the engine (see
						// the button choice below). Because it is not null, the rest of the
						// constructor can tell an engine row apart.
						specialDeleteButtonFrame = CreateTextRect(mainUI.stdYellowFont, wideTabMaker.rectTransform);
						specialDeleteButtonFrame.text = "Remove engine";
						specialDeleteButtonFrame.alignment = TextAnchor.MiddleCenter;
						LayoutElement sf = specialDeleteButtonFrame.gameObject.AddComponent<LayoutElement>();
						sf.flexibleHeight = 0f;
						sf.preferredHeight = 24f;
						// The engine block is moved in front of the prefab's tech, quantity,
						// tonnage and criticals columns in the row's horizontal layout.
						wideTabMaker.transform.SetAsFirstSibling();
						break;
						default:
						blowThrough = true;
						break;
					}
					break;
					default:
					blowThrough = true;
					break;
				}
			} else {
				blowThrough = true;
			}
			
			if (blowThrough) {
			// Every row that is not an engine row keeps the prefab label in place. The label may
			// overflow vertically, and it is aligned to the top for fat rows or the middle for
			// thin ones.
			label = main.transform.GetChild(0).GetComponent<Text>();//weapons/components
			label.text = namePrefix + componentName;
            label.verticalOverflow = VerticalWrapMode.Overflow;
			if (fAllowFatCriticals) {
				label.alignment = TextAnchor.UpperLeft;
			} else {
				label.alignment = TextAnchor.MiddleLeft;
			}
			}

			// Six group toggles are added only for rows backed by an installed critical. Stockpile
			// rows without a critical get none.
			if (critical != null) {
				group1 = GroupToggle(Critical.Group.Group1, main.rectTransform);
				group2 = GroupToggle(Critical.Group.Group2, main.rectTransform);
				group3 = GroupToggle(Critical.Group.Group3, main.rectTransform);
				group4 = GroupToggle(Critical.Group.Group4, main.rectTransform);
				group5 = GroupToggle(Critical.Group.Group5, main.rectTransform);
				group6 = GroupToggle(Critical.Group.Group6, main.rectTransform);
			}

			// Tech values other than these three leave the tech text as the prefab set it.
			switch (blueprint.tech) {
				case CriticalBlueprint.Tech.Both: tek.text = "All"; break;
				case CriticalBlueprint.Tech.Clan: tek.text = "Clan"; break;
				case CriticalBlueprint.Tech.Sphere: tek.text = "I.S."; break;
			}
			if(fAllowFatCriticals) {
				tek.alignment = TextAnchor.UpperRight;
			} else {
				tek.alignment = TextAnchor.MiddleRight;
			}
            LayoutElement tekWidth = tek.gameObject.GetComponent<LayoutElement>();
            tekWidth.preferredWidth = minMaxWidth;

            // The quantity column always starts at 0 here.
            qty.text = 0.ToString();
			if(fAllowFatCriticals) {
				qty.alignment = TextAnchor.UpperRight;
			} else {
				qty.alignment = TextAnchor.MiddleRight;
			}
            LayoutElement qtyWidth = qty.gameObject.GetComponent<LayoutElement>();
            qtyWidth.preferredWidth = minMaxWidth;

            ton.text = weight.ToString();
			if(fAllowFatCriticals) {
				ton.alignment = TextAnchor.UpperRight;
			} else {
				ton.alignment = TextAnchor.MiddleRight;
			}
            LayoutElement tonWidth = ton.gameObject.GetComponent<LayoutElement>();
            tonWidth.preferredWidth = minMaxWidth;

            // A criticals count of zero or less shows an empty cell rather than "0".
            if (crits <= 0) {
                crt.text = "";
            } else {
                crt.text = crits.ToString();
            }
            crt.verticalOverflow = VerticalWrapMode.Overflow;
			if(fAllowFatCriticals) {
				crt.alignment = TextAnchor.UpperRight;
			} else {
				crt.alignment = TextAnchor.MiddleRight;
			}
            LayoutElement crtWidth = crt.gameObject.GetComponent<LayoutElement>();
            crtWidth.preferredWidth = minMaxWidth;

            // The whole row is at least as tall as the height value used for its initial size.
            LayoutElement elementHeight = main.gameObject.GetComponent<LayoutElement>();
            elementHeight.minHeight = height;

            // On an engine row the click handler goes only on the "Remove engine" text. Every
            // other row uses the Button already on the prefab root.
            Button button = null;
			if(specialDeleteButtonFrame != null) {
				button = specialDeleteButtonFrame.gameObject.AddComponent<Button>();
			} else {
				button = main.gameObject.GetComponent<Button>();
			}
            button.onClick.AddListener(delegate {
                if (mechLab != null) {
                    switch (storage) {
                        case Storage.Installed:
                            // Installed items do nothing when clicked on the Groups page, because
                            // that page uses the group toggles instead.
                            if (mechLab.page != MechLab.Page.Groups) {
                                if (critical != null) {
                                    switch (critical.blueprint.specificType) {
                                        case CriticalBlueprint.SpecificType.TorsoMountWeapon:
                                        case CriticalBlueprint.SpecificType.SplitWeapon:
										bool hasMoved = false;
                                            // A split-capable weapon is moved rather than removed,
                                            // and only when the variant still has free critical
                                            // space. If the diagram shows a different part, that
                                            // part is tried when it has enough space. Otherwise
                                            // the move targets the critical's current part, and
                                            // the outward walk below is skipped.
                                            if (critical.blueprint.isSplitModularCustomizable) {
                                                if (mechLab.diagram.variant.freeCriticalSpace > 0) {
													Critical.MechPart futureTry = critical.mechPart;
													int peek = 200;
													bool tryHere = false;
													if (mechLab.diagram.mechPart != critical.mechPart) {
														if (Critical.AvailableCriticalSpaceOnPart(critical.ownerVariant, mechLab.diagram.mechPart) >= critical.criticals) {
															futureTry = mechLab.diagram.mechPart;
														}
														RelocateCritical(futureTry);
														tryHere = true;
													}
													if (!tryHere) {
														// Walks outward from part to part until it finds
														// one, other than the current part, with enough
														// space for all of this item's criticals. It stops
														// after at most 200 steps and then gives None, which
														// covers parts that loop back on themselves.
														while (true) {
															futureTry = Critical.AdjacentPart_Outward(futureTry);
															if (futureTry != critical.mechPart) {
																if (Critical.AvailableCriticalSpaceOnPart(critical.ownerVariant, futureTry) >= critical.criticals) {
																	break;
																}
															}
															peek -= 1;
															if (peek <= 0) {
																futureTry = Critical.MechPart.None;
																break;
															}
														}
														if (futureTry != Critical.MechPart.None && futureTry != critical.mechPart) {
															RelocateCritical(futureTry);
															hasMoved = true;
														}
													}
                                                }
                                            }
                                            // When no move was flagged, the error sound plays.
                                            // This includes the branch that relocates straight to
                                            // the diagram's part.
                                            if (!hasMoved) {
                                                UISoundPlayback(UIaudio, MainUI.mechlab_error.clip, 1f, 0f);
                                            }
                                            break;
                                        default:
										bool allowPull = true;
										bool clearWarning = false;
										// A foul engine heatsink is not pulled. It is relocated to
										// the shown part if its criticals fit there, and otherwise
										// to None.
										if (critical.foulEngineHeatSink) {
											clearWarning = true;
										} else if (critical.engineStoredHeatsink) {
											allowPull = false;
										}
										if (clearWarning) {
											 Critical.MechPart fph = Critical.MechPart.None;
											 if (Critical.AvailableCriticalSpaceOnPart(critical.ownerVariant, mechLab.diagram.mechPart) >= critical.criticals) {
												fph = mechLab.diagram.mechPart;
											 }
										    RelocateCritical(fph);
										} else {
										if (allowPull) {
											// A critical can be pulled only when it belongs to the
											// variant shown in the diagram. Stored engine
											// heatsinks were already blocked above.
											if (critical.ownerVariant != mechLab.diagram.variant || critical.ownerVariant == null) {
												allowPull = false;
											}
										}
                                            switch (blueprint.specificType) {
                                                case CriticalBlueprint.SpecificType.Gyro: //Destroy attached engine too!!
                                                // Removing the gyro also detaches the engine and
                                                // calls EngineJJRemoval(false), then tells the user
                                                // why more parts vanished. This branch leaves
                                                // allowPull unchanged, so the gyro itself is still
                                                // pulled below.
                                                if (mechLab.diagram.variant.engine != null) {
                                                    mechLab.diagram.variant.engine.owner = null;
                                                    EngineJJRemoval(false);
													MessageBox.QuickMessageBox("Removing a gyro also removes the engine\nand every other component bound to it.");
                                                }
                                                break;
                                                case CriticalBlueprint.SpecificType.Engine:
												// An engine is pulled only from its own row on the
												// centre torso panel.
												if (panel.part != Critical.MechPart.TorsoC) {
													allowPull = false;
												} else {
													EngineJJRemoval(true);
												}
                                                break;
                                                case CriticalBlueprint.SpecificType.BallisticAmmo: case CriticalBlueprint.SpecificType.MissileAmmo: case CriticalBlueprint.SpecificType.PlasmaAmmo:
                                                case CriticalBlueprint.SpecificType.Ammo:
                                                case CriticalBlueprint.SpecificType.BAPodSpace:
                                                case CriticalBlueprint.SpecificType.BombBayDoors:
                                                case CriticalBlueprint.SpecificType.BombBay:
                                                // After ammo or bay items are removed, each weapon
                                                // that can sometimes use ammo refetches its ammo so
                                                // its supply reflects what is left.
                                                foreach (Critical other in mechLab.diagram.variant.criticals) {
                                                    if (other.blueprint.mechlabItemType == MechLab.ItemDisplayType.Weapon) {
                                                        if (other.blueprint.canSometimesUseAmmo) {
                                                        other.RefetchAmmo();
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                            // Clearing the owner is what removes the part from the
                                            // mech. The move sound is followed by a type sound
                                            // (energy, or ballistic for missile, artillery and
                                            // ammo). Pitch is set to 0.75 so removals sound lower
                                            // than installs, which use 1.
                                            if (allowPull) {
                                                critical.owner = null;
								                if (UIaudio.isPlaying) {
								                    UIaudio.Stop();
								                }
								                UIaudio.PlayOneShot(MainUI.mechlab_move.clip, Main.reader.soundVolume);
                                                switch (critical.blueprint.mechlabItemType) {
                                                    case MechLab.ItemDisplayType.Weapon:
                                                    switch (critical.blueprint.weaponType) {
                                                        case CriticalBlueprint.WeaponType.Energy:
                                                        UIaudio.PlayOneShot(MainUI.mechlab_energy.clip, Main.reader.soundVolume);
                                                        break;
                                                        case CriticalBlueprint.WeaponType.Missile:
                                                        case CriticalBlueprint.WeaponType.Artillery:
                                                        UIaudio.PlayOneShot(MainUI.mechlab_ballistic.clip, Main.reader.soundVolume);
                                                        break;
                                                    }
                                                    break;
                                                    case MechLab.ItemDisplayType.Ammo:
                                                    UIaudio.PlayOneShot(MainUI.mechlab_ballistic.clip, Main.reader.soundVolume);
                                                    break;
                                                }
							                    UIaudio.pitch = 0.75f;
                                            } else {
                                                UISoundPlayback(UIaudio, MainUI.mechlab_error.clip, 1f, 0f);
                                            }
											}
                                            break;
                                    }
                                }
                            }
                            break;
                        case Storage.Stockpile:
                        bool hasInstalled = false;
					    AudioClip useSound = MainUI.mechlab_move.clip;
					    int extraCountForceHeatsink = 0;
					    // This is the part the install is checked and placed against. It begins as
					    // the part shown in the diagram.
					    Critical.MechPart fakeLocation = mechLab.diagram.mechPart;
					    if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink) {
					        extraCountForceHeatsink = mechLab.diagram.variant.extraEngineHeatSinkSpaceAvailable;
					        // A heatsink dropped on a non-torso part while bonus engine heatsink
					        // space remains is redirected to the centre torso. The hint is shown
					        // only once per diagram, because hsinkHint stays set afterwards.
					        if (extraCountForceHeatsink > 0) {
					            switch (mechLab.diagram.mechPart) {
					                case Critical.MechPart.TorsoL:
					                case Critical.MechPart.TorsoC:
					                case Critical.MechPart.TorsoR:
					                break;
					                default:
					                fakeLocation = Critical.MechPart.TorsoC;
					                if (!mechLab.diagram.hsinkHint) {
					                    MessageBox.QuickMessageBox("Heatsink will be installed on the\ntorso using bonus critical space.");
					                    mechLab.diagram.hsinkHint = true;
					                }
					                break;
					            }
					        }
					    }
					    if (blueprint.AllowedInPart(fakeLocation, mechLab.diagram.variant)) {
						Critical hover = null;
						switch (blueprint.specificType) {
							case CriticalBlueprint.SpecificType.Cockpit:
							case CriticalBlueprint.SpecificType.LifeSupport:
							bool specialAllow = false;
							// Cockpit and life support must match. A cockpit is allowed when no
							// life support is fitted, or when the fitted life support's customInt1
							// equals the cockpit's id. Life support is allowed when no cockpit is
							// fitted, or when the cockpit's id equals the life support's
							// customInt1.
							Critical tmp = blueprint.specificType == CriticalBlueprint.SpecificType.Cockpit ? mechLab.diagram.variant.lifeSupport : mechLab.diagram.variant.cockpit;
							switch (blueprint.specificType) {
								case CriticalBlueprint.SpecificType.Cockpit:
								if (tmp != null) {
									if (tmp.blueprint.customInt1 == blueprint.id) {
										specialAllow = true;
									}
								} else {
									specialAllow = true;
								}
								break;
								case CriticalBlueprint.SpecificType.LifeSupport:
								if (tmp != null) {
									if (tmp.blueprint.id == blueprint.customInt1) {
										specialAllow = true;
									}
								} else {
									specialAllow = true;
								}
								break;
							}
							if (specialAllow) {
							hover = Critical.Add(mechLab.diagram.variant, blueprint, mechLab.diagram.mechPart);
							}
							break;
							case CriticalBlueprint.SpecificType.JumpJet:
							if (mechLab.diagram.variant.engine != null) {
							if (blueprint.AllowedInPart(mechLab.diagram.mechPart, mechLab.diagram.variant)) {
							switch (blueprint.specificType) {
							case CriticalBlueprint.SpecificType.JumpJet:
							// Jump jets need an engine and a mech weight within customInt1 to
							// customInt2 inclusive. The count of jump jets already fitted must
							// also be below the variant's maximum: with a maximum of 4 and 4
							// fitted, nothing is added.
							if (mechLab.diagram.variant.mechWeight >= blueprint.customInt1 && mechLab.diagram.variant.mechWeight <= blueprint.customInt2) {
							int occupyJJCounter = 0;
							foreach (Critical other in mechLab.diagram.variant.criticals) {
								if (other.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet) {
									occupyJJCounter += 1;
							}}
							if (mechLab.diagram.variant.maxAllowedJumpJets > occupyJJCounter) {
							hover = Critical.Add(mechLab.diagram.variant, blueprint, mechLab.diagram.mechPart);
							}}
							break;
							default:
							break;
							}}
							} else { MessageBox.QuickMessageBox("An engine should go in before\ninstalling jumpjets."); }
							break;
							case CriticalBlueprint.SpecificType.Engine:
							if (mechLab.diagram.variant.gyro != null) {
							hover = Critical.Add(mechLab.diagram.variant, blueprint, mechLab.diagram.mechPart);
							// The engine case depends on a gyro. A null result from Add means the
							// engine did not fit, and the user is told so.
							if (hover == null) { MessageBox.QuickMessageBox("This engine is either too large\nor heavy to fit in."); }
							} else { MessageBox.QuickMessageBox("You need to install a gyro first."); }
							break;
							case CriticalBlueprint.SpecificType.SplitWeapon:
							case CriticalBlueprint.SpecificType.TorsoMountWeapon:
							// This changes the diagram's selected part to the left torso before
							// the install. That change is still in place when the overview is
							// refreshed.
							mechLab.diagram.mechPart = Critical.MechPart.TorsoL;
							hover = Critical.ArmorInternalCriticalInstall(blueprint, mechLab.diagram.variant);
							break;
							default:
							    // A heatsink placed on any torso part re-reads the bonus space
							    // here. The value used below is the one read before the heatsink
							    // is added.
							    if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink) {
							        switch (fakeLocation) {
							            case Critical.MechPart.TorsoL:
							            case Critical.MechPart.TorsoC:
							            case Critical.MechPart.TorsoR:
							            extraCountForceHeatsink = mechLab.diagram.variant.extraEngineHeatSinkSpaceAvailable;
							            break;
							        }
							    }
							    // All other items are added at the chosen location, which may be
							    // the redirected centre torso for heatsinks.
							    hover = Critical.Add(mechLab.diagram.variant, blueprint, fakeLocation, true);
							break;
						}
						if (hover != null) {
						    hasInstalled = true;
						    switch (hover.blueprint.mechlabItemType) {
							    case MechLab.ItemDisplayType.Weapon:
							    switch (hover.blueprint.weaponType) {
								    case CriticalBlueprint.WeaponType.Energy:
								    useSound = MainUI.mechlab_energy.clip;
								    break;
								    case CriticalBlueprint.WeaponType.Missile:
								    case CriticalBlueprint.WeaponType.Artillery:
								    useSound = MainUI.mechlab_ballistic.clip;
								    break;
							    }
							    break;
							    case MechLab.ItemDisplayType.Ammo:
							    // A newly installed ammo item makes each ammo-capable weapon
							    // refetch, so the weapons can pick the new ammo up.
							    foreach (Critical other in mechLab.diagram.variant.criticals) {
								    if (other.blueprint.mechlabItemType == MechLab.ItemDisplayType.Weapon) {
									    if (other.blueprint.canSometimesUseAmmo) {
										    other.RefetchAmmo();
									    }
								    }
							    }
							    break;
						    }
						    switch (hover.blueprint.specificType) {
						        case CriticalBlueprint.SpecificType.HeatSink:
						        // A heatsink that did not become an engine heatsink is marked as
						        // an extra engine heatsink when bonus space was available before
						        // it was added.
						        if (!hover.engineHeatsink) {
						            if (extraCountForceHeatsink > 0) {
						                hover.extraEngineHeatsink = true;
						            }
						        }
						        break;
						        case CriticalBlueprint.SpecificType.SplitWeapon:
						        case CriticalBlueprint.SpecificType.TorsoMountWeapon:
						        if (hover.blueprint.isSplitModularCustomizable) {
						            useSound = MainUI.mechlab_ballistic.clip;
						        }
						        break;
						    }
					    }
						}
						// Any successful install plays the move sound and then the type sound at
						// normal pitch. A blocked install plays the error sound.
						if (hasInstalled) {
							if (UIaudio.isPlaying) {
								UIaudio.Stop();
							}
							UIaudio.PlayOneShot(MainUI.mechlab_move.clip, Main.reader.soundVolume);
							UIaudio.PlayOneShot(useSound, Main.reader.soundVolume);
							UIaudio.pitch = 1f;
						} else {
							UISoundPlayback(UIaudio, MainUI.mechlab_error.clip, 1f, 0f);
						}
						break;
            		}
                    // This runs after every click in either storage mode, even one that changed
                    // nothing.
                    mechLab.OverviewText();
                }
            });
            // Hovering the clickable part shows the item info and plays the lab's rollover tick.
            // Leaving it hides the info.
            UIHoverTool tool = button.gameObject.AddComponent<UIHoverTool>();
            tool.HoverCommands += delegate {
                ShowInfo();
                MainUI.mainUI.mechLab.Sound_RolloverTick();
            };
            tool.ExitCommands += delegate {
                HideInfo();
            };
            // The new row starts with its group checkboxes and stats labels toggled off.
            GroupCheckboxes_DisplayToggle(false, true);
            StatsLabels_DisplayToggle(false, true);
        }
    }
}
