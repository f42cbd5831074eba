/*
 * Runs a mech's life in the scene: simulation and input each frame, respawn of a destroyed
 * networked local player, and teardown. Update checks critical systems, heat and legs, then reads
 * the pilot's controls or hands off to AI, then resolves aiming, targeting and whether the target
 * is still valid. When a networked local player is destroyed and its respawn timer has run out,
 * Update calls Respawn. Respawn picks a spawn point, queues a RespawnGhost that builds the
 * replacement, and ends with Del. Del and OnDestroy both unhook the mech from Main.reader's shared
 * mech list, the player slot and the HUD, and OnDestroy also clears threat and incoming variant
 * entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mech3DotNet;
using ControlMode = UnitEntity.ControlMode;
using FireMode = UnitEntity.FireMode;

public partial class Mech:MonoBehaviour
{
    /// <summary>
    /// Unity calls this when the component is destroyed. It repeats the reference removal Del
    /// already does, so a mech destroyed without going through Del still leaves Main.reader.mechs
    /// and the player slot. Removing it from the list a second time does no harm, because
    /// List.Remove just returns false for an item that is absent.
    /// </summary>
    void OnDestroy()
    {
        // Clears this unit from every other mech's threat table, so no surviving mech keeps a key
        // that points at the destroyed unit.
        RemoveAllThreat();
        switch(controlMode)
        {
            // Only mechs fed from the network have an entry in incomingVariants, keyed first by
            // client id and then by myNetSubID.
            case ControlMode.Networked:
            case ControlMode.NetAIRemote:
                //Remove incommingVariant entries
                Dictionary<int,Variant> clientVariants = null;
                // If the client has no dictionary, TryGetValue returns false and nothing is
                // removed.
                bool pass = Main.reader.netBenchWrapper.incomingVariants.TryGetValue(myNetworkController.myClientData.id,out clientVariants);
                if(pass)
                {
                    if(clientVariants.ContainsKey(myNetSubID))
                    {
                        clientVariants.Remove(myNetSubID);
                    }
                    // When a client's last sub entry is gone, its whole dictionary is dropped, so
                    // the outer table never keeps an empty per-client map. Example: a client with
                    // sub IDs 0 and 1 loses 1 and keeps its map; losing 0 afterwards removes the
                    // client key.
                    if(clientVariants.Count <= 0)
                    {
                        Main.reader.netBenchWrapper.incomingVariants.Remove(myNetworkController.myClientData.id);
                    }
                }
                break;
        }
        #region Remove references
        // playerMech is cleared only when it points at this mech, so a different current player
        // mech stays untouched.
        if(Main.reader.playerMech==this)
        {
            Main.reader.playerMech = null;
        }
        Main.reader.mechs.Remove(this);
        // aimPoint lives on its own GameObject, which is why it is destroyed here explicitly.
        if(aimPoint!=null)
        {
            Destroy(aimPoint.gameObject);
        }
        DestroyHUD();
        #endregion
    }

    /// <summary>
    /// Walks every mech in Main.reader.mechs and deletes this mech's unit as a key from each other
    /// mech's threats dictionary; the self check skips its own table.
    /// </summary>
    void RemoveAllThreat()
    {
        //Remove all other mechs threat of this one
        foreach(Mech m in Main.reader.mechs)
        {
            if(m != this)
            {
                if(m.threats.ContainsKey(unit))
                {
                    m.threats.Remove(unit);
                }
            }
        }        
    }

    /// <summary>
    /// Shortcut to the static MainUI instance. It can be null, which DestroyHUD checks before
    /// touching any widget.
    /// </summary>
    public MainUI ui{get{return MainUI.mainUI;}}
    /// <summary>
    /// Set by Del and never cleared in this code, so once true it marks a mech that is already
    /// being torn down.
    /// </summary>
    bool _inDeletionProcess; public bool inDeletionProcess{get{return _inDeletionProcess;}}

    //Always call this to delete mech
    public void Del(bool immediate=false)
    {
        // The guard makes Del run its teardown once per mech; any later call does nothing.
        if(!inDeletionProcess)
        {
            _inDeletionProcess = true;
            #region Remove references
            if(Main.reader.playerMech==this)
            {
                Main.reader.playerMech = null;
            }
            Main.reader.mechs.Remove(this);
            DestroyHUD();
            // immediate chooses DestroyImmediate, which removes mNode's GameObject at once;
            // Destroy waits until the end of the frame.
            if(mNode!=null)
            {
                if(!immediate)
                {
                    Destroy(mNode.gameObject);
                }
                else
                {
                    DestroyImmediate(mNode.gameObject);
                }
            }
            // The unit is always destroyed through the deferred Destroy, whatever immediate says.
            Destroy(unit);
            #endregion
        }
    }

    /// <summary>
    /// Each HUD widget is destroyed only when its owner, or hudOwner for targeting, is this mech.
    /// Deleting an AI or remote mech therefore leaves the player's own HUD in place.
    /// </summary>
    void DestroyHUD()
    {
        if(ui != null)//Pointless with headless server, use Reader.mechs as there should be only one
        {
            if(ui.weaponsRack!=null)
            {
                if(ui.weaponsRack.owner==this)
                {
                    ui.weaponsRack.Destroy();
                }
            }
            if(ui.equipmentRack!=null)
            {
                if(ui.equipmentRack.owner==this)
                {
                    ui.equipmentRack.Destroy();
                }
            }
            // The radar icon is removed for every mech whenever a UI exists, unlike the widgets
            // that check their owner.
            unit.DestroyRadarIcon();
            if(ui.radarUI!=null)
            {
                if(ui.radarUI.owner==this)
                {
                    ui.radarUI.Destroy();
                }
            }
            if(ui.compassUI!=null)
            {
                if(ui.compassUI.owner==this)
                {
                    ui.compassUI.Destroy();
                }
            }
            if(ui.targeting!=null)
            {
                if(ui.targeting.hudOwner==this)
                {
                    ui.targeting.Destroy();
                }
            }
        }
    }

    #region Task Reader calls this one at the right method, either for network or local game
    /// <summary>
    /// Only a networked local player goes through the spawn search and queues a replacement mech.
    /// Every caller ends in Del(false), so the old mech is always removed.
    /// </summary>
    public void Respawn()
    {
        // networkedLocalPlayer is read once so the branch does not depend on state that changes
        // later in this call.
        bool fromLocal = networkedLocalPlayer;
        
        DestroyHUD();//Destroy HUD as soon as possible
        
        if(fromLocal)
        {
            NetBenchPacket p = null;
            
            p = unit.Network_TriggerPacket(NetWrapper.DataType.ClearMech,-2);//Announce client to free mech ownership
            netBench.SendReliableFile(p,1);
            
            // The current pose is the fallback. It survives only when the map has no op points,
            // and in that case useRandom later moves the new mech to a random node anyway.
            Vector3 savedPosition = mNode.transform.position;
            Quaternion savedRotation = transform.rotation;
            
            bool useRandom = true;
            
            bool successfull = false;
            
            // With op points present, the mech may spawn only at one that is allied and
            // selectable, that is uncontested or fully deployed, and that has no enemy mech within
            // 120 units. The point nearest the old position wins. Example: valid points 50 and 300
            // units away give the 50 one; an allied point with an enemy 100 units from it is
            // skipped.
            if(reader.opPointNodes.Count>0)
            {
                useRandom = false;
                //Use nearest OpPoint
                float nearestDistance = Mathf.Infinity;
                foreach(var node in reader.opPointNodes)
                {
                    IFF targetIFF = null;
                    // Nodes whose iff key is missing from IFF.teams are skipped.
                    bool passIFF = IFF.teams.TryGetValue(node.localAsset.iff,out targetIFF);
                    if(passIFF)
                    {
                        if(node.localAsset.selectable&&targetIFF.IsAllied(iff))
                        {
                            if(!node.localAsset.contested||(node.localAsset.contested&&node.localAsset.deployProgress==1f))//Not contested varient means it's deployed and should not be contested
                            {
                                //Check for close enemies
                                bool enemyNearby = false;
                                // The scan stops at the first enemy found within range; mechs that
                                // are not enemies never block a point.
                                foreach(Mech m in reader.mechs)
                                {
                                    if(m!=this)
                                    {
                                        if(m.iff.IsEnemy(iff))
                                        {
                                            if(Vector3.Distance(m.mNode.transform.position,node.transform.position)<120f)//120 Max safe range
                                            {
                                                //dangerously close
                                                enemyNearby = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if(!enemyNearby)
                                {
                                    //Compare relative to previous position
                                    float distance = Vector3.Distance(node.transform.position,transform.position);
                                    if(distance<nearestDistance)
                                    {
                                        savedPosition = node.transform.position;
                                        // The spawn facing comes from the node's angle around the
                                        // vertical axis, not from the old mech.
                                        savedRotation = Quaternion.Euler(0f,node.localAsset.angle,0f);
                                        nearestDistance = distance;
                                        successfull = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A map with no op points counts as success, and useRandom stays true so the new
                // mech lands on a random node.
                successfull = true;
            }
            
            // When op points exist but none passes the checks, successfull stays false and team
            // defeat is sent instead of spawning.
            if(successfull)
            {
                // The ghost object carries the spawn work in StartCommands. The old mech is
                // deleted right after this block, so everything the delegate needs is first copied
                // into locals.
                var m_giGhost = new GameObject("Respawn ghost");
                var respawnGhost = m_giGhost.AddComponent<RespawnGhost>();
                
                //Store
                bool remAIorOnlinePlayer = remoteAIorOnlinePlayer;
                IFF newIFF = iff;
                ControlMode cMode = controlMode;
                
                respawnGhost.StartCommands = delegate {

                    // The stage is checked when the delegate runs, not when it is built, so no
                    // mech is created if the game has left InGame in between.
                    if(ui.stage==MainUI.Stage.InGame)//Async
                    {
                        GameObject o = new GameObject("Mech");
                        
                        o.transform.position = savedPosition;
                        o.transform.rotation = savedRotation;
                        
                        if(useRandom)
                        {
                            // Random placement replaces the saved pose set just above.
                            reader.MoveToRandomNode(o,newIFF,true);
                        }
                        
                        NetBenchClient cCopy = null;
                        
                        // The client data is copied out of the old network controller so the new
                        // mech keeps the same client identity.
                        if(remAIorOnlinePlayer)
                        {
                            cCopy = myNetworkController.myClientData;
                        }
                        
                        Mech m = o.AddComponent<Mech>();
                        
                        if(fromLocal)
                        {
                            // The next variant is cast to VariantMini, fully repaired, and
                            // assigned as the new mech's Variant, so the replacement starts
                            // undamaged.
                            VariantMini mPlus = (VariantMini)Main.nextVariant;
                            mPlus.FullRepair();
                            m.variant = (Variant)mPlus;
                        }
                        else
                        {
                            if(remAIorOnlinePlayer)
                            {
                            }
                        }
                        
                        // chassis, iff and controlMode are filled in, and client data reapplied,
                        // before SetUp is called.
                        m.chassis = m.variant.chassis;
                        m.iff = newIFF;
                        m.controlMode = cMode;
                        if(cCopy!=null)
                        {//Reapply moved client data
                            m.myNetworkController.myClientData = cCopy;
                        }
                        
                        m.SetUp();
                        // A coin flip gives the new mech a side-on camera rotation of either +90
                        // or -90 degrees.
                        if (UnityEngine.Random.Range(0, 2) == 0)
                        {
                            m.extraCameraRotation = Quaternion.Euler(0,90,0);
                        }
                        else
                        {
                            m.extraCameraRotation = Quaternion.Euler(0,-90,0);
                        }
                        
                        m.RespawnOnRemote(-2,true);
                    }
                };
            }
            else
            {
                //Announce team defeat to all clients, it removes passive AI handling on connected clients
                reader.netBenchWrapper.SendTeamDefeat(iff);
            }
        }
        // Reached on every path, including callers that are not local and failed spawn searches.
        Del(false);
    }
    
    //This one is useful for our API
    internal UnityEngine.Networking.NetworkError SendReliableFile(NetBenchPacket p,int destiny=1) {return netBench.SendReliableFile(p,destiny);}
    #endregion

    /// <summary>
    /// Puts the mech in ControlMode.Empty and drops the raw network controller, which detaches it
    /// from its previous network owner.
    /// </summary>
    void NeutralizeNetState()
    {
        //Called for takeover or respawn/new AI
        controlMode = ControlMode.Empty;
        myNetworkControllerRaw = null;
    }
    
    #region State calculations
    /// <summary>
    /// Order matters here. The life-critical checks may set Destroyed before the input and movement
    /// sections read state. Leg actuator flags are recomputed after their first use, so that use
    /// sees last frame's values. Aiming runs after input, so targeting uses the reticle as it
    /// stands this frame.
    /// </summary>
    void Update()
    {
        // Local mechs reset to full turning scale every frame; the turn input section further down
        // may replace it.
        if(isLocalOrPlayer){mNode.turningSpeedStick=1f;}
        // -v-v-v- State control -v-v-v-
        NetBenchPacket bp;
        if(state!=State.Destroyed)
        {
            #region Check for lost functionality
            //Destruct when engine goes off
            if(variant.engine!=null)
            {
                // A missing or non-functional engine or life support destroys the mech. Later
                // sections of this same frame already see Destroyed.
                if(!variant.engine.functional)
                {
                    state = State.Destroyed;
                }
            }
            else
            {
                state = State.Destroyed;
            }
            if(variant.lifeSupport!=null)
            {
                if(!variant.lifeSupport.functional)
                {
                    state = State.Destroyed;
                }
            }
            else
            {
                state = State.Destroyed;
            }
            #endregion
            #region Constant state

            //Only for mechs in motion
            if(!mNode.airborne&&state==State.Motion)
            {
                // When both legs have fewer than three working actuators, a grounded moving mech
                // drops straight into the forward fall animation. leftLegOK and rightLegOK are
                // updated further down, so this test uses the previous frame's values.
                if(!leftLegOK&&!rightLegOK)
                {
                    //Jump to fallen animation instantly
                    myAnimator.state = CustomAnimator.State.FallenForward;
                }
            }
            
            // The heat and sensor rules run only for mechs simulated on this machine.
            if(!remoteAIorOnlinePlayer)
            {
                // timeOverheated grows with real time while heat is at its highest level, and
                // drains at one second per second otherwise. Example: 4 s overheated then 2 s
                // cooler leaves 2.
                if(heatLevelHighest)
                {
                    timeOverheated+=Time.deltaTime;
                }
                else
                {
                    timeOverheated = Mathf.MoveTowards(timeOverheated,0f,Time.deltaTime);
                }
                // More than 3 s overheated destroys a powered mech, more than 6 s an unpowered
                // one. Example: 4 s overheated kills a powered mech but not an unpowered one.
                if(power)//Power let's mech cope periods of high heat, to a light degree
                {
                    if(timeOverheated>3f)
                    {
                        state = State.Destroyed;
                    }
                }
                else
                {
                    if(timeOverheated>6f)
                    {
                        state = State.Destroyed;
                    }
                }
                
                //If sensors offline, remove target
                if(!sensors)
                {
                    if(target!=null){target = null;}
                }
            }
            #endregion
            #region Manual state
            
            #region Heatsink bypass
            // The override can only be toggled while powered. Turning it on also clears any
            // pending forced shutdown and its timer.
            if(power)//Could toggle overriding shutdown if powered on
            {
                if(InputNeedButtonDown("Heat override"))
                {
                    shutdownOverride = !shutdownOverride;
                    if(shutdownOverride)
                    {
                        forcedShutdownTimer = 0f;
                        forcedShutdown = false;
                    }
                }
            }
            #endregion
            #region Flush CCP
            // A flush needs a coolant pod and heat above zero. A networked local player sends
            // FlushCoolant first; then heat drops by heatsinkNumber times Main.heatMultiplier, so
            // 10 and 1.5 remove 15. coolantPod.customInt1 goes up by one per flush.
            if(InputNeedButtonDown("Flush coolant"))
            {
                if(coolantPod!=null)
                {
                    if(heat>0f)
                    {
                        if(networkedLocalPlayer)
                        {
                            bp = unit.Network_TriggerPacket(NetWrapper.DataType.FlushCoolant,-2);
                            netBench.SendReliableFile(bp,1);
                        }
                        
                        heat-=heatsinkNumber*Main.heatMultiplier;
                        Sound_Flush();
                        coolantPod.customInt1++;
                    }
                }
                else
                {
                    //Is local player when first statement is checked so no need here
                    if(controlMode==ControlMode.Player)
                    {
                        // A player with no pod only gets a message lasting 2 seconds.
                        HDock.AddEntry("Coolant pod missing or depleted.", 2.0f, float.PositiveInfinity);
                    }
                }
            }
            #endregion
            #region Zoom
            // Zoom mixes a hold with a latch. Holding Zoom opens the reticle and clears the latch,
            // releasing it closes the reticle unless latched, and Zoom lock flips the latch. The
            // last check keeps the reticle open whenever the latch is set, whatever happened
            // above.
            if(controlMode==ControlMode.Player)//Local players only
            {
                if(InputNeedButton("Zoom"))
                {
                    if(retZoom.lockedMode)
                    {
                        retZoom.lockedMode = false;//Could toggle mode if zoom held
                    }
                    retZoom.mode = ReticleZoom.Mode.Open;
                }
                else
                {
                    if(!retZoom.lockedMode)
                    {
                        retZoom.mode = ReticleZoom.Mode.Closed;
                    }
                }
                if(InputNeedButtonDown("Zoom lock"))
                {
                    retZoom.lockedMode = !retZoom.lockedMode;
                }
                
                if(retZoom.lockedMode)//Fixing from programming disaster
                {
                    retZoom.mode = ReticleZoom.Mode.Open;
                }
            }
            #endregion
            #region C3 Actions
            if(sensors)//If sensors off, no info about other unitsw for C3
            {
                if(c3Master)
                {
                    if(variant.c3MasterComs!=null)
                    {
                    }
                }
                if(c3Slave)
                {
                    if(variant.c3SlaveComs!=null)
                    {
                    }
                }
            }
            #endregion
            // Runs only while the mech is not destroyed.
            Zellbrigen();
            #endregion
        }
        else
        {
            #region Destroyed State actions
            // A destroyed mech drops both its zoom and the latch.
            if(reticleZoomed)//Case of one destroyed at close range
            {
                if(retZoom.lockedMode)
                {
                    retZoom.lockedMode = false;
                }
                retZoom.mode = ReticleZoom.Mode.Closed;
            }
            if(networkedLocalPlayer&&controlMode==ControlMode.Player)
            {
                if(ui.stage==MainUI.Stage.InGame)
                {
                    // Respawn ends in Del, so Update returns right away instead of working on a
                    // mech that is being torn down.
                    if(respawnTimer<=0f)
                    {
                        Respawn();
                        return;//Important return, respawn sequence take over
                    }
                }
            }
            #endregion
            // A destroyed mech never keeps a target.
            target = null;
        }
        #region Legs actuators
        // A blown-off leg counts as zero actuators; otherwise the variant counts the working ones.
        // A leg is OK with three or more, so 2 fails and 3 passes.
        if(!variant.legLblownOff)
        {
            leftLegActuators = variant.WorkingLegActuators(Critical.MechPart.LegL);
        }
        else
        {
            leftLegActuators = 0;
        }
        if(!variant.legRblownOff)
        {
            rightLegActuators = variant.WorkingLegActuators(Critical.MechPart.LegR);
        }
        else
        {
            rightLegActuators = 0;
        }
        leftLegOK = leftLegActuators>2;
        rightLegOK = rightLegActuators>2;
        #endregion
        #region Engine audio
        UpdateEngineSpeed();
        // Engine volume follows normalized speed times the global sound volume, so a stopped mech
        // is silent.
        engineSound.volume = mNode.absoluteSpeedNormalized * reader.soundVolume;
        // Heat sink power, heat sink count and jump jet capacity are rebuilt from zero every frame
        // from the functional criticals. A destroyed heat sink or jet stops counting on the next
        // frame.
        _heatsinkPower = 0;//Natural heat sinks, as in no wasted space being wasted
        _heatsinkNumber = 0;
        maxjumpjets = 0;
        foreach(var c in criticals)
        {
            if(c.functional)
            {
                switch(c.blueprint.specificType)
                {
                    case CriticalBlueprint.SpecificType.HeatSink:
                        _heatsinkPower += c.blueprint.coolingValue;
                        _heatsinkNumber++;
                        break;
                    case CriticalBlueprint.SpecificType.JumpJet:
                        maxjumpjets ++;
                        break;
                }
            }
        }
        // Fuel changes this way only on the ground. Above capacity, for example after jets are
        // lost, it falls to the new maximum at 4 per second; below capacity it refills at 0.5 per
        // second. Example: 3 working jets refill empty tanks in 6 s.
        if(!mNode.airborne)
        {
            if(maxjumpjets<jumpjetFuel)
            {
                jumpjetFuel = Mathf.MoveTowards(jumpjetFuel,maxjumpjets,Time.deltaTime * 4f);
            }
            else
            {
                jumpjetFuel = Mathf.MoveTowards(jumpjetFuel,maxjumpjets,Time.deltaTime * 0.5f);
            }
        }
        #region Forced shutdown
        // With forcedShutdown set and no override, the timer climbs at 1 per second, and after 3 s
        // power is switched off. The override toggle above resets this timer.
        if(forcedShutdown&&!shutdownOverride)
        {
            forcedShutdownTimer = Mathf.MoveTowards(forcedShutdownTimer,3f,Time.deltaTime);
            if(forcedShutdownTimer>=3f)
            {
                //Not in original dos games, let's add this quirk
                power = false;//Shutdown mech anyway
            }
            else
            {
            }
        }
        #endregion
        #endregion
        AnimUpdate();
        #region Controls
        #region AI
        // AI is called for every mech before the player controls; what it does for each control
        // mode is decided inside AI.
        AI();
        #endregion
        #region Human player
        #region Driving
        if(controlMode==ControlMode.Player)
        {
            #region Stop if destroyed
            if(state==State.Motion)
            {
                // A null path means manual driving; otherwise FollowPath steers and returns the
                // path that is left.
                if(path==null)//Manual control
                {
                    #region Throttle control
                    bool add = false;
                    // Digital input sets full speed for as long as it is held and reports its
                    // direction in net_fwdNeed and net_bwdNeed. add gives it priority over the
                    // throttle lever for this frame. With no input the target is zeroed unless
                    // constantThrottle is on.
                    float analogValue = InputNeedThrottle();
                    float newTargetSpeedForward = 0f;
                    float newTargetSpeedBackward = 0f;
                    if(analogValue>0f)//Forward
                    {
                        if(state==State.Motion&&power)
                        {
                            mNode.speedTarget = 0f;
                            
                            newTargetSpeedForward = mNode.topForwardSpeed;
                            mNode.constantThrottle = false;
                            add = true;
                            
                            net_fwdNeed = true;
                        }
                    }
                    if(analogValue<0f)//Backward
                    {
                        if(state==State.Motion&&power)
                        {
                            mNode.speedTarget = 0f;
                            
                            newTargetSpeedBackward = mNode.topBackwardSpeed;
                            mNode.constantThrottle = false;
                            add = true;
                            
                            net_bwdNeed = true;
                        }
                    }
                    if(analogValue==0f)
                    {
                        net_fwdNeed = false;
                        net_bwdNeed = false;
                        if(!mNode.constantThrottle)
                        {
                            mNode.speedTarget = 0f;
                        }
                    }
                    
                    if(!add)//Do not affect throttle if player wants to move
                    {
                        if(state==State.Motion&&power)//Throttle control don't works for unpowered mechs
                        {
                            // oneThirdThrottle is a tenth of top forward speed. Throttle 2 to 9
                            // give one to eight tenths, and Throttle max gives full speed.
                            // Example: top speed 60 gives 6, 12 and so on up to 48, then 60.
                            float oneThirdThrottle = mNode.topForwardSpeed/10f;
                            
                            bool updateThrottle = false;
                            
                            //New, sticks
                            float stickValue = -Main.inputAxes.throttleSliderP;
                            if(stickValue!=0f)
                            {
                                newTargetSpeedForward = Mathf.Clamp01(stickValue)*mNode.topForwardSpeed;
                                newTargetSpeedBackward = -Mathf.Clamp(stickValue,float.NegativeInfinity,0f)*mNode.topBackwardSpeed;
                                
                                updateThrottle = true;
                            }
                            else
                            {
                                // When the lever comes back to zero from a non-zero value, the
                                // throttle is set to stop once. The keys are read only while the
                                // lever sits at zero.
                                if(oldThrottleStick!=stickValue)
                                {
                                    newTargetSpeedForward = 0f;
                                    newTargetSpeedBackward = 0f;
                                    updateThrottle = true;
                                }
                                
                                //Original
                                if(InputNeedButtonDown("Throttle stop"))
                                {
                                    newTargetSpeedForward = 0f;
                                    newTargetSpeedBackward = 0f;
                                    updateThrottle = true;
                                }
                                else
                                if(InputNeedButtonDown("Throttle 2"))
                                {
                                    newTargetSpeedForward = oneThirdThrottle;
                                    newTargetSpeedBackward = 0f;
                                    updateThrottle = true;                                
                                }
                                else
                                if(InputNeedButtonDown("Throttle 3"))
                                {
                                    newTargetSpeedForward = oneThirdThrottle * 2f;
                                    newTargetSpeedBackward = 0f;
                                    updateThrottle = true;
                                }
                                else
                                if(InputNeedButtonDown("Throttle 4"))
                                {
                                    newTargetSpeedForward = oneThirdThrottle * 3f;
                                    newTargetSpeedBackward = 0f;
                                    updateThrottle = true;
                                }
                                else
                                if(InputNeedButtonDown("Throttle 5"))
                                {
                                    newTargetSpeedForward = oneThirdThrottle * 4f;
                                    newTargetSpeedBackward = 0f;
                                    updateThrottle = true;
                                }
                                else
                                if(InputNeedButtonDown("Throttle 6"))
                                {
                                    newTargetSpeedForward = oneThirdThrottle * 5f;
                                    newTargetSpeedBackward = 0f;
                                    updateThrottle = true;
                                }
                                else
                                if(InputNeedButtonDown("Throttle 7"))
                                {
                                    newTargetSpeedForward = oneThirdThrottle * 6f;
                                    newTargetSpeedBackward = 0f; 
                                    updateThrottle = true;
                                }
                                else
                                if(InputNeedButtonDown("Throttle 8"))
                                {
                                    newTargetSpeedForward = oneThirdThrottle * 7f;
                                    newTargetSpeedBackward = 0f;
                                    updateThrottle = true;
                                }
                                else
                                if(InputNeedButtonDown("Throttle 9"))
                                {
                                    newTargetSpeedForward = oneThirdThrottle * 8f;
                                    newTargetSpeedBackward = 0f;
                                    updateThrottle = true;
                                }
                                else
                                if(InputNeedButtonDown("Throttle max"))
                                {
                                    newTargetSpeedForward = mNode.topForwardSpeed;
                                    newTargetSpeedBackward = 0f;
                                    updateThrottle = true;
                                }
                                else
                                if(InputNeedButtonDown("Throttle reverse"))
                                {
                                    //Reproduce current relative speeds, then negated
                                    float oldReFw = Mathf.Clamp(mNode.speedTarget,0f,float.PositiveInfinity)/mNode.topForwardSpeed;
                                    float oldRevEv = Mathf.Abs(Mathf.Clamp(mNode.speedTarget,float.NegativeInfinity,0f))/Mathf.Abs(mNode.topBackwardSpeed);
                                    
                                    float acceptedFwSpeed = oldRevEv * mNode.topForwardSpeed;
                                    float acceptedRevSpeed = oldReFw * mNode.topBackwardSpeed;
                                    
                                    newTargetSpeedForward = acceptedFwSpeed;
                                    newTargetSpeedBackward = acceptedRevSpeed; 
                                    updateThrottle = true;
                                }
                            }
                            
                            
                            
                            // Stored on every powered frame so the return-to-zero test above can
                            // compare against the previous lever value.
                            oldThrottleStick = stickValue;
                            
                            if(updateThrottle)
                            {
                                // In every branch at most one of the two parts is non-zero, so
                                // their sum is simply the chosen target.
                                ThrottleSetAuto((newTargetSpeedForward + newTargetSpeedBackward),false);
                            }
                        }
                        else
                        {
                            newTargetSpeedForward = 0f;
                            newTargetSpeedBackward = 0f;
                        }
                    }
                    else//Move actions overrrides movement control
                    {
                        // With digital input the target is set directly to the full speed chosen
                        // above.
                        mNode.speedTarget = newTargetSpeedForward + newTargetSpeedBackward;
                    }
                    #endregion
                    #region Turn control
                    //Left/right, npmal speed
                    float nValue = InputNeedTurn();
                    
                    // Turn input is zeroed when the mech is not moving or has no power, and it is
                    // ignored entirely while the legs auto-return.
                    if(state!=State.Motion||!power)
                    {
                        nValue = 0f;
                    }
                    
                    if(!_legAutoReturning)
                    {
                        if(nValue!=0f)//player wants to turn
                        {
                            // The magnitude scales the turn rate and the sign picks the side.
                            // Example: -0.4 turns left at 0.4 scale.
                            mNode.turningSpeedStick = Mathf.Abs(nValue);
                            mNode.leftNeed = nValue<0f;
                            mNode.rightNeed = nValue>0f;
                        }
                        else//Player wants to stop or move straight
                        {
                            mNode.leftNeed = false;
                            mNode.rightNeed = false;
                            mNode.turningSpeedStick = 1f;
                        }
                    }
                    #endregion
                }
                else//Pathfinding control
                {
                    //Current follow path
                    path = FollowPath(mNode,path);
                }
            }
            else//Not in motion
            {
                ResetAllMovementNeed();
            }
            #endregion
        }
        #region Powerdown
        // Any state other than Motion brakes the mech. The target is zeroed, linear speeds fall by
        // 4 per second and turn rates by 1 per second, so a mech at speed 8 stops in 2 s.
        if(state!=State.Motion)
        {
            mNode.speedTarget = 0f;
            
            mNode.speedBackward = Mathf.MoveTowards(mNode.speedBackward,0f,Time.deltaTime * 4f);
            mNode.speedForward = Mathf.MoveTowards(mNode.speedForward,0f,Time.deltaTime * 4f);
            
            mNode.turningSpeed_L = Mathf.MoveTowards(mNode.turningSpeed_L,0f,Time.deltaTime);
            mNode.turningSpeed_R = Mathf.MoveTowards(mNode.turningSpeed_R,0f,Time.deltaTime);
        }
        #endregion
        #endregion
        #region Controls
        // Power toggles in any state, and everything in the block below needs power.
        if(InputNeedButtonDown("Powerup"))
        {
            power = !power;
        }
        if(power)
        {
            #region MASC
            // lastMasc reads the backing field before the toggle, so a packet goes out only on a
            // frame where MASC really changed. Toggling needs a MASC part in the variant.
            bool lastMasc = _mascEngaged;//Local check
            if(InputNeedButtonDown("MASC toggle"))
            {
                if(variant.masc!=null)
                {
                    mascEngaged = !mascEngaged;
                }
            }
            if(networkedLocalPlayer)
            {
                if(mascEngaged!=lastMasc)
                {
                    NetBenchPacket p = null;
                    if(mascEngaged)
                    {
                        p = unit.Network_TriggerPacket(NetWrapper.DataType.MASCon,-2);
                    }
                    else
                    {
                        p = unit.Network_TriggerPacket(NetWrapper.DataType.MASCoff,-2);
                    }
                    netBench.SendReliableFile(p,1);
                }
            }
            #endregion
            #region Jump jets
            bool jumpjetsOn = false;
            bool jumpAction = false;
            // Player and networked local mechs jump from their own input; all other mechs follow
            // net_jumpNeed.
            if(controlMode==ControlMode.Player||networkedLocalPlayer)//Uni local (new)
            {
                jumpAction = InputNeedButton("Jump");
            }
            else
            {
                jumpAction = net_jumpNeed;//allied jump netcode
            }
            if(jumpAction)
            {
                if(state==State.Motion)
                {
                    // Holding jump while in Motion burns 1.25 fuel per second, so 3 fuel lasts 2.4
                    // s.
                    jumpjetFuel = Mathf.MoveTowards(jumpjetFuel,0f,Time.deltaTime * 1.25f);
                    
                    if(jumpjetFuel>0f)
                    {
                        // Vertical speed grows by 20 for each second of thrust.
                        mNode.speedVertical += Time.deltaTime * 20;
                        
                        if(!mNode.airborne)
                        {
                            // The first thrust frame marks the mech airborne and lifts it 0.25
                            // units in world space.
                            mNode.airborne = true;
                            mNode.transform.Translate(0f,0.25f,0f,Space.World);
                        }
                        
                        //Sound
                        if(!jumpJetSound.isPlaying)
                        {
                            jumpJetSound.volume = Main.reader.soundVolume;
                            jumpJetSound.Play();
                        }
                        
                    }
                    else//fuel <=0
                    {
                        if(jumpJetSound.isPlaying)
                        {
                            jumpJetSound.Stop();
                        }
                    }
                }
                // jumpjetsOn follows the held input even when fuel is empty or the mech is not in
                // Motion, and net_jumping sends that value.
                jumpjetsOn = true;
            }
            else
            {
                // Not airborne but had jumpjets on?
                if(jumpJetSound.isPlaying)
                {
                    jumpJetSound.Stop();
                }
            }
            // Volume is set again every frame, so a change to the sound setting takes effect while
            // the jets are still playing.
            jumpJetSound.volume = reader.soundVolume;
            
            if(networkedLocalPlayer)
            {
                net_jumping = jumpjetsOn;//netcode out let unconditional
            }
            #endregion
            #region Targeting
            // With no current selection, both next and previous start at the first op point in the
            // list.
            if(InputNeedButtonDown("Next OpPoint"))
            {
                if(reader.opPointNodes.Count>0)
                {
                    if(selOpPoint==null)
                    {
                        selOpPoint = reader.opPointNodes[0];
                    }
                    else
                    {
                        selOpPoint = OpPointNode.NextOpPoint(reader.opPointNodes,selOpPoint);
                    }
                }
            }
            if(InputNeedButtonDown("Previous OpPoint"))
            {
                if(reader.opPointNodes.Count>0)
                {
                    if(selOpPoint==null)
                    {
                        selOpPoint = reader.opPointNodes[0];
                    }
                    else
                    {
                        selOpPoint = OpPointNode.PrevOpPoint(reader.opPointNodes,selOpPoint);
                    }
                }
            }
            // Nearest picks the op point closest to this mech, ignoring team and state. On a tie
            // the earlier point in list order is kept.
            if(InputNeedButtonDown("Nearest OpPoint"))
            {
                if(reader.opPointNodes.Count>0)
                {
                    OpPointNode nearest = null;
                    float nearestDistance = Mathf.Infinity;
                    foreach(OpPointNode node in reader.opPointNodes)
                    {
                        //Compare relative to previous position
                        float distance = Vector3.Distance(transform.position,node.transform.position);
                        if(nearest==null)
                        {
                            nearest = node;
                            nearestDistance = distance;
                        }
                        else
                        {
                            if(distance<nearestDistance)
                            {
                                nearest = node;
                                nearestDistance = distance;
                            }
                        }
                    }
                    selOpPoint = nearest;
                }
            }
            #endregion
            #region Others
            if(InputNeedButtonDown("Get up"))
            {
                // Getting up needs the Fallen state and the animator's timer at 1 or more.
                if(state==State.Fallen)
                {
                    if(myAnimator.customTimer>=1f)
                    {
                        state = State.GetUp;
                    }
                }
            }
            // The fire mode flips between Linked and Group; any other value becomes Linked.
            if(InputNeedButtonDown("Fire mode"))
            {
                if(fireMode==FireMode.Linked)
                {
                    fireMode = FireMode.Group;
                }
                else
                {
                    fireMode = FireMode.Linked;
                }
            }
            if(InputNeedButtonDown("Next ammo"))
            {
                // ChangedAmmo is sent only when NextAmmo reports a change and the mech is a
                // networked local player.
                if(NextAmmo())
                {
                    if(networkedLocalPlayer)
                    {
                        NetBenchPacket p = unit.Network_TriggerPacket(NetWrapper.DataType.ChangedAmmo,-2);
                        netBench.SendReliableFile(p,1);
                    }
                }
            }
            if(InputNeedButtonDown("Next weapon"))
            {
                NextWeaponOrGroup();
            }
            #region Torso Lock
            // A tap toggles the lock on its first held frame, while the timer is still 0. Holding
            // past 0.5 s forces the lock on, and releasing after such a hold turns it off.
            // Example: a 0.2 s tap from unlocked leaves it locked, while a 1 s hold ends unlocked.
            if(InputNeedButton("Lock torso"))
            {
                if(torsoTwistLockToggleTimer>0.5f)
                {
                    torsoTwistLock = true;
                }
                else if(torsoTwistLockToggleTimer==0f)
                {
                    torsoTwistLock = !torsoTwistLock;
                }
                torsoTwistLockToggleTimer = Mathf.MoveTowards(torsoTwistLockToggleTimer,1f,Time.deltaTime);
            }
            else
            {
                if(torsoTwistLockToggleTimer>0.5f)
                {
                    torsoTwistLock = false;
                }
                else
                {
                    // While locked and the key is not held, the reticle is recentred every frame.
                    if(torsoTwistLock)
                    {
                        ui.reticle.ToCenter(false);//Modified on 21-12-2022, failing stability
                    }
                }
                // Reset on release, so the next press counts as a fresh tap.
                torsoTwistLockToggleTimer = 0f;
            }
            if(InputNeedButtonDown("Torso autoreturn toggle"))
            {
                // This flips the shared setting in reader.quickSettings, not a per-mech value.
                reader.quickSettings.torsoAutoReturn = !reader.quickSettings.torsoAutoReturn;
            }
            if(InputNeedButtonDown("Center legs to torso"))
            {
                StartLegAutoReturn();
            }
            #endregion
            #endregion
        }
        #region Camera position
        // Cycles First, ThirdSide, ThirdHigh and back to First; any other camera mode is left as
        // it is.
        if(InputNeedButtonDown("External camera"))
        {
            if(cameraMode==CameraMode.First)
            {
                cameraMode = CameraMode.ThirdSide;
            }
            else if(cameraMode==CameraMode.ThirdSide)
            {
                cameraMode = CameraMode.ThirdHigh;
            }
            else if(cameraMode==CameraMode.ThirdHigh)
            {
                cameraMode = CameraMode.First;
            }
        }
        #endregion
        #endregion
        #endregion
        #region Stun update
        if(!remoteAIorOnlinePlayer)//This is purely a visual/gameplay feature, never synced online
        {
            // When instability passes maxInstability on the ground, it resets and a coin flip
            // knocks the mech backward or forward, but only from the Motion animation. Below that,
            // it drains at 0.5 per second every frame.
            if(instability>maxInstability&&!mNode.airborne)
            {
                instability = 0f;
                if(UnityEngine.Random.Range(0,2)==0)
                {
                    if(myAnimator.state==CustomAnimator.State.Motion)
                    {
                        myAnimator.state = CustomAnimator.State.FallenBackward;
                    }
                }
                else
                {
                    if(myAnimator.state==CustomAnimator.State.Motion)
                    {
                        myAnimator.state = CustomAnimator.State.FallenForward;
                    }
                }
            }
            instability = Mathf.MoveTowards(instability,0f,Time.deltaTime*0.5f);
        }
        #endregion
        #region Ejection
        // Ejecting only sets Destroyed; the destroyed-state actions and respawn take effect in the
        // next Update.
        if(InputNeedButtonDown("Eject"))
        {
            state = State.Destroyed;
        }
        #endregion
        #endregion
        #region Torso limits
        
        // l.x bounds torsoTwist.x on both sides, and l.y and l.z are the lower and upper bounds of
        // torsoTwist.y. Values out of range are eased back with Lerp at twice deltaTime instead of
        // clamped, so an overshoot returns over several frames.
        if(!_legAutoReturning)
        {
            //Void movements ifr leg autoreturn running
            float speedo = 2f;
            
            Vector3 l = DFN_TorsoLimits(chassis);
            
            if(torsoTwist.x<-l.x)
            {
                torsoTwist.x = Mathf.Lerp(torsoTwist.x,-l.x,Time.deltaTime * speedo);
            }
            else
            if(torsoTwist.x>l.x)
            {
                torsoTwist.x = Mathf.Lerp(torsoTwist.x,l.x,Time.deltaTime * speedo);
            }
            if(torsoTwist.y<l.y)
            {
                torsoTwist.y = Mathf.Lerp(torsoTwist.y,l.y,Time.deltaTime * speedo);
            }
            else
            if(torsoTwist.y>l.z)
            {
                torsoTwist.y = Mathf.Lerp(torsoTwist.y,l.z,Time.deltaTime * speedo);
            }
        }
        #endregion
        #region Hip y corrections
        RaycastHit inform;
        bool doIt = false;
        // The ray starts hipStandPosition.magnitude above mNode and runs 90 percent of that length
        // down, hitting solid ground only. Example: a magnitude of 10 tests from 10 above the node
        // down to 1 above it. The mech is lifted onto ground it has sunk into by at least a tenth
        // of hip height, and never pushed down.
        doIt = Physics.Raycast(mNode.transform.position+Vector3.up*hipStandPosition.magnitude,Vector3.down,out inform,hipStandPosition.magnitude * 0.9f,(int)Main.layer_solidGround);
        if(doIt)
        {
            mNode.transform.position = inform.point;
        }
        #endregion
        #region Weapons and target action
        // Aiming and targeting need only power.
        if(power)//Must be online regardles of engine or LS
        {
            switch(controlMode)//Targeting systems past this states that AI controls aiming to just withdraw local target acquisition for the player
            {
                case ControlMode.Player:
                    #region Bodytwist
                    // With no main camera, the player gets no aiming this frame.
                    Camera c = Camera.main;
                    if(c!=null)
                    {
                        if(ui.stage!=MainUI.Stage.InGameHighLight)//If ui stage highlight, targeting hold last position of the reticle
                        {
                            // The reticle's saved screen position is projected 1200 units in front
                            // of the camera to give a far aim point.
                            Vector3 mdFix = new Vector3(ui.reticle.savedMousePosition.x,ui.reticle.savedMousePosition.y,1200f);
                            aimPoint.position = c.ScreenToWorldPoint(mdFix);//We take the untouched distance from actual mouse position, and not the one that server_1 uses
                        }
                        
                        #region Finding valid target position from camera, to avoid loogin at the skybox
                        
                        //Move torso collider out of the way when formmatting aimraycast
                        int ogTorsoLayer = torsoCollider.gameObject.layer;
                        // The torso collider sits on layer 2 during the aim casts so it cannot
                        // block them; it is restored after target cycling.
                        torsoCollider.gameObject.layer = 2;//Ignore Raycast layer
                        bool fixedRay = false;
                        RaycastHit aimRay;
                        Vector3 lastPosition = c.transform.position;
                        // Casts from the camera toward aimPoint. A hit on one of this mech's own
                        // collider parts, meaning layer 10 with a UnitColliderPart it owns,
                        // restarts the cast 0.125 units past the hit along the same direction. Any
                        // other hit, or no hit, ends the loop. Each restart moves the origin
                        // forward, so the remaining distance keeps shrinking.
                        while(true)
                        {
                            Vector3 pointerDistance = aimPoint.position - lastPosition;
                            fixedRay = Physics.Raycast(lastPosition,pointerDistance,out aimRay,pointerDistance.magnitude,(int)Main.layer_noWeaponCollidees);
                            
                            //Now this, ignore parts of ourselves for the ray
                            if(fixedRay)
                            {
                                bool hitOtherObject = true;
                                if(aimRay.collider.gameObject!=null)//Null check in the case that is unfinished
                                {
                                    if(aimRay.collider.gameObject.layer==10)//Mech collider
                                    {
                                        UnitColliderPart c3 = aimRay.collider.gameObject.GetComponent<UnitColliderPart>();
                                        if(c3!=null)
                                        {
                                            if(c3.mechOwner==this)//Ours, ignore it!
                                            {
                                                //Match ray from new position
                                                lastPosition = (aimRay.point + (aimPoint.position - lastPosition).normalized * 0.125f);
                                                fixedRay = false;
                                                hitOtherObject = false;
                                            }
                                        }
                                    }
                                }
                                if(hitOtherObject)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        if(fixedRay)
                        {
                            #region That's done
                            // On a hit, the aim point snaps to the surface and aimedObject records
                            // what was hit.
                            aimPoint.position = aimRay.point;
                            aimedObject = aimRay.collider.gameObject;//Global value
                            
                            // Target under reticle first takes the unit behind a mech collider
                            // part. Otherwise it takes aimedZAnimRef if its animation definition
                            // is alive and in an attackable activation. If neither applies, the
                            // target is cleared.
                            if(InputNeedButtonDown("Target under reticle"))
                            {
                                object nTarget = null;
                                
                                if(aimedObject.layer==10)
                                {
                                    UnitColliderPart colid3 = aimedObject.GetComponent<UnitColliderPart>();
                                    if(colid3!=null)
                                    {
                                        nTarget = colid3.unit;
                                    }
                                }
                                
                                if(nTarget==null)
                                {
                                    //Ok, better if aiming at structure
                                    if(aimedZAnimRef!=null)
                                    {
                                        if(aimedZAnimRef.parentAnimDef!=null)
                                        {
                                            if(aimedZAnimRef.parentAnimDef.health>0f)
                                            {
                                                //Valid activation
                                                AnimDef.AnimActivation a = aimedZAnimRef.parentAnimDef.activation;
                                                if(a==AnimDef.AnimActivation.WeaponHit||a==AnimDef.AnimActivation.ActionedThenIdle||a==AnimDef.AnimActivation.WeaponOrCollideHit)
                                                {
                                                    nTarget = aimedZAnimRef;
                                                }
                                            }
                                        }
                                    }
                                }
                                
                                target = nTarget;
                            }
                            #endregion
                        }
                        else
                        {
                            if(InputNeedButtonDown("Target under reticle"))
                            {
                                target = null;//No target no trouble
                            }
                        }
                        #endregion
                        
                        if(InputNeedButtonDown("Next Enemy"))
                        {
                            EnemyMechTargetCycle();
                        }
                        
                        // Restores the torso layer saved before the casts.
                        torsoCollider.gameObject.layer = ogTorsoLayer;
                    }
                    break;
                #endregion
                // AI and NetAILocal mechs aim through AI_Aim; any other mode does no aiming here.
                case ControlMode.AI:
                case ControlMode.NetAILocal:
                    AI_Aim();
                    break;
            }
        }
        
        // A unit target that no longer shows on radar is dropped.
        if(target!=null)
        {
            if(targetUnit!=null)
            {
                if(!CanSeeOnRadar(targetUnit))//Giving one more chance
                {
                    target = null;
                }
            }
        }
        // A structure target is dropped once its animation definition's health reaches zero, or
        // once it leaves the attackable activations. Those are WeaponHit, ActionedThenIdle and
        // WeaponOrCollideHit, the same set that reticle targeting accepts.
        if(targetStructure!=null)
        {
            if(targetStructure.parentAnimDef!=null)
            {
                if(targetStructure.parentAnimDef.health<=0f)
                {
                    //Forget about target, direct recovery
                    target = null;
                }
                else
                {
                    var s = targetStructure.parentAnimDef.activation;
                    if(!(s==AnimDef.AnimActivation.WeaponHit||s==AnimDef.AnimActivation.ActionedThenIdle||s==AnimDef.AnimActivation.WeaponOrCollideHit))
                    {
                        //Is on non attackable animation, which means that it should not be a target
                        target = null;
                    }
                }
            }
        }
        #endregion
    }
    #endregion
    #region DosFormattedNumbers
    /// <summary>
    /// UnMech3 chassis take their torso limits from reader.GetNewMechDFN; every other chassis falls
    /// back to mechDfn.torso_limits. Update reads x as the symmetric twist limit and y and z as the
    /// lower and upper pitch bounds.
    /// </summary>
    Vector3 DFN_TorsoLimits(Mech.Chassis chassis)
    {
        {
            switch(ChassisFromGame(chassis))
            {
                case ChassisGame.UnMech3:
                    {
                        NewMechDFN mDFN = reader.GetNewMechDFN(chassis);
                        return mDFN.torsoLimits;
                    }
            }
        }
        return mechDfn.torso_limits;//Default
    }
    #endregion
}
