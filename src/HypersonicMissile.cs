/*
 * Runs a flare-called airstrike as a state machine that advances once per game tick. Using a flare
 * from Idle starts it, Waiting finds the flare among projectiles or nearby props, and
 * PendingConfirmation confirms on a tap of Context or cancels on a hold. A confirmed strike picks
 * missile offsets and spawns an invisible decoy jet beside the player, then PreStrikeBarrage fires
 * the missiles one by one, gives the decoy a landing task and spawns the main jet. Inbound steers
 * that jet at the flare with rising speed until it hits, when Detonate sets off explosions and a
 * shockwave, cleans up and hands over to PostStrike for a delayed report. All stages share the
 * target position, flare, jets and timers held in fields.
 */
using System;
using GTA;
using GTA.Native;
using GTA.Math;
using GTA.UI;

namespace HypersonicMissileMod
{
    public class HypersonicMissile : Script
    {
        /// <summary>
        /// Normal order is Idle, Waiting, PendingConfirmation, PreStrikeBarrage, Inbound,
        /// PostStrike and back to Idle; Waiting, PendingConfirmation, PreStrikeBarrage and Inbound
        /// can also drop straight back to Idle.
        /// </summary>
        private enum StrikeState
        {
            Idle,
            Waiting,
            PendingConfirmation,
            PreStrikeBarrage,
            Inbound,
            PostStrike
        }

        /// <summary>
        /// One static generator serves the message picks, barrage offsets, approach angles and
        /// shockwave spin.
        /// </summary>
        private static Random rnd = new Random();

        private StrikeState currentState = StrikeState.Idle;
        /// <summary>
        /// Game.GameTime deadline reused by two stages: Waiting uses it as a 500 ms grace before
        /// confirmation, and PostStrike uses the 4500 ms report delay that Detonate sets.
        /// </summary>
        private int actionTime = 0;
        /// <summary>
        /// Together with isContextHeld, this carries one press of Context across ticks, so that
        /// releasing within 500 ms confirms and holding longer cancels.
        /// </summary>
        private int contextPressTime = 0;
        private bool isContextHeld = false;
        /// <summary>
        /// Starts as the player's position when the flare is used and is then refreshed from the
        /// flare each tick while the flare exists; the barrage, jet spawn, steering and explosions
        /// all aim here.
        /// </summary>
        private Vector3 targetPosition;
        /// <summary>
        /// May hold either a Projectile or a landed Prop; it is deleted and cleared on abort, on
        /// detonation and when the strike fails.
        /// </summary>
        private Entity activeFlare;
        private Vehicle jet;
        private Vehicle decoyJet;
        private float currentJetSpeed;
        private float initialJetSpeed;
        /// <summary>
        /// Speed cap for the main jet's velocity; with the m/s-to-mph factor used at impact, 350 is
        /// about 783 mph.
        /// </summary>
        private float maxJetSpeed = 350f;
        private float jetAcceleration = 25f;
        private string jetModelName = "ion_duke";
        /// <summary>
        /// Set from jet.Speed times 2.23694, the metres-per-second to miles-per-hour factor, at the
        /// moment Detonate is called.
        /// </summary>
        private float impactSpeedMph = 0f;
        /// <summary>
        /// The constructor sizes barrageOffsets from this value, so the loop bound and the array
        /// length stay equal only if this is set before construction.
        /// </summary>
        private int missileCount = 8;
        private float barrageRadius = 25f;
        /// <summary>
        /// Only "ring" and "circle" (case-insensitive) have their own layouts; any other value,
        /// "spiral" included, gets the square scatter.
        /// </summary>
        private string barragePattern = "spiral";
        /// <summary>
        /// Counts missiles already fired in the current barrage; reset to zero on each
        /// confirmation.
        /// </summary>
        private int barrageIndex = 0;
        /// <summary>
        /// Game.GameTime at which the next barrage step may run: 1000 ms after confirming, 150 ms
        /// between missiles, 4500 ms after the last one.
        /// </summary>
        private int nextBarrageTime = 0;
        /// <summary>
        /// Looped particle handles on the main jet; zero means none, and Detonate removes only the
        /// nonzero ones and zeroes them again.
        /// </summary>
        private int jetPtfx1 = 0;
        private int jetPtfx2 = 0;
        private int jetPtfx3 = 0;
        private Vector3[] barrageOffsets;
        private Vector3 decoyFlightDir;
        /// <summary>
        /// The decoy's spawn position minus the player's position; PreStrikeBarrage keeps pulling
        /// the decoy back to the player plus this offset.
        /// </summary>
        private Vector3 decoyOffset;
        /// <summary>
        /// Until this time the main jet holds its starting speed of 100, then acceleration begins.
        /// </summary>
        private int missileAccelerationTime = 0;
        /// <summary>
        /// Chosen once per strike, so every barrage missile comes in from the same compass
        /// direction.
        /// </summary>
        private float barrageStrikeAngle = 0f;
        /// <summary>
        /// Throttles the flare search in Waiting to one scan per 250 ms.
        /// </summary>
        private int nextFlareCheckTime = 0;
        
        /// <summary>
        /// One entry is picked at random and shown when the strike is confirmed.
        /// </summary>
        private string[] mwMessages = new string[] {
            "Asset confirmed. Monitoring airspace for flare deployment... Stand by for radar confirmation.",
            "Merryweather HQ: Activating flare, tracking resumed. We have an airstrike authorized... holster the manual targeting markers."
        };
        
        /// <summary>
        /// One entry is picked at random for the strike report in PostStrike, run through
        /// string.Format with the impact speed as its only argument.
        /// </summary>
        private string[] hqMessages = new string[] {
            "Any feedback player? I'm sure Merryweather will be glad to assist again in the near future.",
            "Another speed increase decrease on account of, uh... insufficient calibration of Soviet AWACS linkage.",
            "More kills in the books this week.",
            "Looking into decreasing the max speed to ensure the safety of the individuals on site is what those calibrations were for..."
        };
        
        private int debugExplosionIndex = 0;
        private ExplosionType[] massiveExplosions = new ExplosionType[]
        {
            ExplosionType.Plane,  
            ExplosionType.Blimp,
            ExplosionType.Tanker
        };

        private Ped decoyPilot;

        /// <summary>
        /// The offsets array is sized here from missileCount, and OnTick is hooked as the per-frame
        /// driver.
        /// </summary>
        public HypersonicMissile()
        {
            barrageOffsets = new Vector3[missileCount];
            this.Tick += OnTick;
        }

        private void OnTick(object sender, EventArgs e)
        {
            switch (currentState)
            {
                case StrikeState.Idle:
                {
                    // Both the thrown flare and the flare gun count, so the strike starts on
                    // either kind of flare use.
                    WeaponHash currentWeapon = Game.Player.Character.Weapons.Current.Hash;
                    bool isLauncher = (currentWeapon == WeaponHash.Flare || currentWeapon == WeaponHash.FlareGun);
                    
                    if (isLauncher)
                    {
                        if (Game.IsControlJustPressed(GTA.Control.Attack))
                        {
                            // The player's position is only a placeholder target until Waiting
                            // finds the flare itself.
                            targetPosition = Game.Player.Character.Position;
                            Notification.Show("~y~Flare deployed. Acquiring targeting data...");
                            // A 500 ms grace before confirmation may begin; without a tracked
                            // flare Waiting allows another 4000 ms past this before giving up.
                            actionTime = Game.GameTime + 500;
                            currentState = StrikeState.Waiting;
                        }
                    }
                    break;
                }
                
                case StrikeState.Waiting:
                {
                    // Scans at most every 250 ms, and only while no live flare is held, so a found
                    // flare is not replaced by later scans.
                    if (Game.GameTime > nextFlareCheckTime)
                    {
                        nextFlareCheckTime = Game.GameTime + 250;
                        if (activeFlare == null || !activeFlare.Exists())
                        {
                            Projectile[] projectiles = World.GetAllProjectiles();
                            foreach (Projectile p in projectiles)
                            {
                                // Takes the first projectile of any kind within 300 m of the
                                // player; nothing else is checked.
                                if (p.Position.DistanceTo(Game.Player.Character.Position) < 300f)
                                {
                                    activeFlare = p;
                                    Notification.Show("~g~Flare tracked! Waiting for impact...");
                                    break;
                                }
                            }
                            
                            // If no projectile matched, a flare that has already landed is looked
                            // for among props within 300 m by comparing model hashes against three
                            // names.
                            if (activeFlare == null || !activeFlare.Exists())
                            {
                                int flareHash1 = Game.GenerateHash("w_ex_flare");
                                int flareHash2 = Game.GenerateHash("prop_flare_01");
                                int flareHash3 = Game.GenerateHash("prop_flare_01b");
                                Prop[] props = World.GetNearbyProps(Game.Player.Character.Position, 300f);
                                foreach (Prop p in props)
                                {
                                    if (p.Model.Hash == flareHash1 || p.Model.Hash == flareHash2 || p.Model.Hash == flareHash3)
                                    {
                                        activeFlare = p;
                                        Notification.Show("~g~Landed flare tracked!");
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    
                    // While the flare is tracked the target follows it, and once actionTime passes
                    // the strike moves to confirmation; if nothing is tracked by 4000 ms after
                    // actionTime (4.5 s after firing), it gives up.
                    if (activeFlare != null && activeFlare.Exists())
                    {
                        targetPosition = activeFlare.Position;
                        if (Game.GameTime > actionTime)
                        {
                            currentState = StrikeState.PendingConfirmation;
                        }
                    }
                    else
                    {
                        if (Game.GameTime > actionTime + 4000)
                        {
                            Notification.Show("~r~Error: Could not track flare signal.");
                            currentState = StrikeState.Idle;
                        }
                    }
                    break;
                }
                
                case StrikeState.PendingConfirmation:
                {
                    // Losing the flare here drops back to Idle without a message.
                    if (activeFlare == null || !activeFlare.Exists())
                    {
                        currentState = StrikeState.Idle;
                        break;
                    }
                    
                    targetPosition = activeFlare.Position;
                    
                    // Shown every frame, since the help text only lasts the frame it is drawn in.
                    Screen.ShowHelpTextThisFrame("Press ~INPUT_CONTEXT~ to Confirm Strike.~n~Hold ~INPUT_CONTEXT~ to Cancel.");
                    
                    if (Game.IsControlJustPressed(GTA.Control.Context))
                    {
                        contextPressTime = Game.GameTime;
                        isContextHeld = true;
                    }
                    
                    // Example: a press at time T released at T+300 confirms; if the key is still
                    // down at T+501 the flare is deleted and the strike aborted instead.
                    if (isContextHeld)
                    {
                        if (Game.IsControlJustReleased(GTA.Control.Context))
                        {
                            isContextHeld = false;
                            string mwMsg = mwMessages[rnd.Next(mwMessages.Length)];
                            Notification.Show(NotificationIcon.CharMerryweather, "Merryweather", "Air Support", mwMsg);
                            Audio.PlaySoundFrontend("Text_Arrive_Tone", "Phone_SoundSet_Default");
                            
                            // Offsets are computed once at confirmation and added to the flare's
                            // live position as each missile fires, so the pattern moves with the
                            // flare.
                            for (int i = 0; i < missileCount; i++)
                            {
                                if (barragePattern.ToLower() == "ring")
                                {
                                    // Ring: even spacing on the rim; with 8 missiles and radius 25
                                    // that is one every 45 degrees at 25 m from the target.
                                    double angle = (i * Math.PI * 2.0) / missileCount;
                                    float ox = (float)Math.Cos(angle) * barrageRadius;
                                    float oy = (float)Math.Sin(angle) * barrageRadius;
                                    barrageOffsets[i] = new Vector3(ox, oy, 0f);
                                }
                                else if (barragePattern.ToLower() == "circle")
                                {
                                    double angle = rnd.NextDouble() * Math.PI * 2.0;
                                    // Circle: taking the square root of a uniform number for the
                                    // radius spreads points evenly over the disc's area instead of
                                    // bunching them at the centre.
                                    float r = (float)Math.Sqrt(rnd.NextDouble()) * barrageRadius;
                                    float ox = (float)Math.Cos(angle) * r;
                                    float oy = (float)Math.Sin(angle) * r;
                                    barrageOffsets[i] = new Vector3(ox, oy, 0f);
                                }
                                else
                                {
                                    // Default: each axis is uniform in [-25, 25), so points fill a
                                    // 50 m square centred on the target.
                                    float ox = (float)(rnd.NextDouble() * (barrageRadius * 2.0) - barrageRadius);
                                    float oy = (float)(rnd.NextDouble() * (barrageRadius * 2.0) - barrageRadius);
                                    barrageOffsets[i] = new Vector3(ox, oy, 0f);
                                }
                            }
                            
                            barrageIndex = 0;
                            barrageStrikeAngle = (float)(rnd.NextDouble() * Math.PI * 2.0);
                            
                            // May pause the script for up to 3 s while the decoy model loads; the
                            // barrage clock starts only after it returns.
                            SpawnDecoyJet();
                            nextBarrageTime = Game.GameTime + 1000;
                            currentState = StrikeState.PreStrikeBarrage;
                        }
                        else if (Game.IsControlPressed(GTA.Control.Context))
                        {
                            if ((Game.GameTime - contextPressTime) > 500)
                            {
                                isContextHeld = false;
                                activeFlare.Delete();
                                activeFlare = null;
                                Notification.Show("~r~Airstrike aborted.");
                                currentState = StrikeState.Idle;
                            }
                        }
                    }
                    break;
                }
                
                case StrikeState.PreStrikeBarrage:
                {
                    if (activeFlare != null && activeFlare.Exists())
                    {
                        targetPosition = activeFlare.Position;
                    }
                    
                    if (decoyJet != null && decoyJet.Exists())
                    {
                        // The nozzle is reset every tick so the decoy keeps flying as a jet.
                        Function.Call(Hash.SET_VEHICLE_FLIGHT_NOZZLE_POSITION, decoyJet, 0f);
                        Vector3 desiredDecoyPos = Game.Player.Character.Position + decoyOffset;
                        // Each tick closes 10% of the gap to the player plus decoyOffset, so the
                        // decoy eases after the player instead of snapping.
                        decoyJet.Position += (desiredDecoyPos - decoyJet.Position) * 0.1f;
                    }

                    if (Game.GameTime > nextBarrageTime)
                    {
                        if (barrageIndex < missileCount)
                        {
                            // Each missile lands at the flare's current position plus its
                            // precomputed offset.
                            Vector3 strikePos = targetPosition + barrageOffsets[barrageIndex];
                            
                            var result = new OutputArgument();
                            // Ground is probed from 100 m above the target height; a result of
                            // exactly zero is taken as a miss and falls back to the target's own
                            // height.
                            Function.Call(Hash.GET_GROUND_Z_FOR_3D_COORD, strikePos.X, strikePos.Y, targetPosition.Z + 100f, result, false);
                            float gz = result.GetResult<float>();
                            if (gz == 0f)
                            {
                                gz = targetPosition.Z;
                            }
                            strikePos.Z = gz;
                            
                            float strikeRadius = 70f;
                            // The missile starts 70 m out along the strike angle and 200 m up, and
                            // aims 50 m below the ground point so its path reaches the surface.
                            Vector3 sourcePoint = strikePos + new Vector3((float)Math.Cos(barrageStrikeAngle) * strikeRadius, (float)Math.Sin(barrageStrikeAngle) * strikeRadius, 200f);
                            Vector3 targetPoint = strikePos - new Vector3(0f, 0f, 50f);
                            
                            Function.Call(Hash.SHOOT_SINGLE_BULLET_BETWEEN_COORDS, 
                                sourcePoint.X, sourcePoint.Y, sourcePoint.Z, 
                                targetPoint.X, targetPoint.Y, targetPoint.Z, 
                                250, true, 
                                Game.GenerateHash("VEHICLE_WEAPON_SPACE_ROCKET"), 
                                Game.Player.Character, 
                                true, false, 1000.0f);
                            
                            barrageIndex++;
                            // Eight missiles arrive over 7 × 150 = 1050 ms, then the 4500 ms pause
                            // lets them finish before the main jet spawns.
                            if (barrageIndex == missileCount)
                            {
                                nextBarrageTime = Game.GameTime + 4500;
                            }
                            else
                            {
                                nextBarrageTime = Game.GameTime + 150;
                            }
                        }
                        else
                        {
                            if (decoyJet != null && decoyJet.Exists())
                            {
                                // Once the barrage has finished, the decoy is given forward speed
                                // and its pilot a landing task.
                                decoyJet.ForwardSpeed = 40f;
                                Function.Call(Hash.SET_VEHICLE_FLIGHT_NOZZLE_POSITION, decoyJet, 0f);
                                Ped pilot = decoyJet.GetPedOnSeat(VehicleSeat.Driver);
                                if (pilot != null)
                                {
                                    Vector3 pointAtPlayer = Game.Player.Character.Position;
                                    // The landing runs from the ground under the player toward a
                                    // point 400 m behind the player's facing, each height probed
                                    // from 100 m above the decoy with the player's height as
                                    // fallback.
                                    Vector3 pointBehindPlayer = Game.Player.Character.Position - Game.Player.Character.ForwardVector * 400f;
                                    
                                    var result = new OutputArgument();
                                    Function.Call(Hash.GET_GROUND_Z_FOR_3D_COORD, pointAtPlayer.X, pointAtPlayer.Y, decoyJet.Position.Z + 100f, result, false);
                                    float gz = result.GetResult<float>();
                                    pointAtPlayer.Z = (gz == 0f) ? Game.Player.Character.Position.Z : gz;
                                    
                                    Function.Call(Hash.GET_GROUND_Z_FOR_3D_COORD, pointBehindPlayer.X, pointBehindPlayer.Y, decoyJet.Position.Z + 100f, result, false);
                                    gz = result.GetResult<float>();
                                    pointBehindPlayer.Z = (gz == 0f) ? Game.Player.Character.Position.Z : gz;

                                    Function.Call(Hash.TASK_PLANE_LAND, 
                                        pilot, 
                                        decoyJet, 
                                        pointAtPlayer.X, pointAtPlayer.Y, pointAtPlayer.Z,
                                        pointBehindPlayer.X, pointBehindPlayer.Y, pointBehindPlayer.Z);
                                }
                            }
                            
                            // If the jet model or the vehicle fails to load, the state returns to
                            // Idle without a message, and the decoy, its pilot and the flare are
                            // deleted, so the next throw searches for a new flare.
                            if (SpawnJet())
                            {
                                // The jet starts at 100 and holds that speed for the first second
                                // before accelerating.
                                currentJetSpeed = 100f;
                                missileAccelerationTime = Game.GameTime + 1000;
                                
                                currentState = StrikeState.Inbound;
                            }
                            else
                            {
                                if (decoyPilot != null && decoyPilot.Exists()) decoyPilot.Delete();
                                if (decoyJet != null && decoyJet.Exists()) decoyJet.Delete();
                                if (activeFlare != null && activeFlare.Exists()) activeFlare.Delete();
                                activeFlare = null;
                                currentState = StrikeState.Idle;
                            }
                        }
                    }
                    break;
                }

                case StrikeState.Inbound:
                {
                    // If the flare is gone, the jet keeps aiming at its last known position.
                    if (activeFlare != null && activeFlare.Exists())
                    {
                        targetPosition = activeFlare.Position;
                    }
                    
                    if (jet != null && jet.Exists())
                    {
                        Vector3 direction = (targetPosition - jet.Position).Normalized;
                        // Pitch is the direction's elevation angle; heading uses atan2(x, y)
                        // negated, so a direction of (0,1,0) gives 0 and (1,0,0) gives -90.
                        float pitch = (float)(Math.Atan2(direction.Z, Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y)) * 180.0 / Math.PI);
                        float heading = (float)(Math.Atan2(direction.X, direction.Y) * -180.0 / Math.PI);
                        jet.Rotation = new Vector3(pitch, 0f, heading);
                        
                        if (Game.GameTime > missileAccelerationTime)
                        {
                            // Adds maxJetSpeed/60 (about 5.83) per tick once accelerating, so 100
                            // climbs to the 350 cap in about 43 ticks.
                            if (currentJetSpeed < maxJetSpeed)
                            {
                                currentJetSpeed += maxJetSpeed / 60f;
                                if (currentJetSpeed > maxJetSpeed)
                                {
                                    currentJetSpeed = maxJetSpeed;
                                }
                            }
                        }
                        
                        // Velocity is overwritten every tick, so the flight path comes from this
                        // steering, not from the jet's own physics.
                        jet.Velocity = direction * currentJetSpeed;
                        
                        Function.Call(Hash.SET_VEHICLE_FLIGHT_NOZZLE_POSITION, jet, 0f);
                        // Engine RPM is forced to full each tick along with the nozzle.
                        jet.CurrentRPM = 1f;
                        
                        // Any of three triggers ends the flight: within 10 m of the target, at or
                        // below 10 m above its height, or any collision.
                        if (jet.Position.DistanceTo(targetPosition) < 10f || jet.Position.Z <= targetPosition.Z + 10f || jet.HasCollided)
                        {
                            impactSpeedMph = jet.Speed * 2.23694f;
                            Detonate();
                        }
                    }
                    else
                    {
                        // If the jet vanished, the decoy, its pilot and the flare are removed and
                        // the state goes back to Idle without a report.
                        if (decoyPilot != null && decoyPilot.Exists()) decoyPilot.Delete();
                        if (decoyJet != null && decoyJet.Exists()) decoyJet.Delete();
                        if (activeFlare != null && activeFlare.Exists()) activeFlare.Delete();
                        activeFlare = null;
                        currentState = StrikeState.Idle;
                    }
                    break;
                }

                case StrikeState.PostStrike:
                {
                    // Waits out the 4500 ms Detonate set before sending the report.
                    if (Game.GameTime > actionTime)
                    {
                        string hqMsg = string.Format(hqMessages[rnd.Next(hqMessages.Length)], impactSpeedMph.ToString("F0"));
                        Notification.Show(NotificationIcon.CharMerryweather, "Merryweather HQ", "Strike Report", hqMsg);
                        Audio.PlaySoundFrontend("Text_Arrive_Tone", "Phone_SoundSet_Default");
                        currentState = StrikeState.Idle;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Loads the jet model, falling back to Lazer, then waits on each load with Script.Wait(0),
        /// which yields a frame per loop while the state stays put. Returns false if the model
        /// never loads or the vehicle is not created, and PreStrikeBarrage then cleans up. A
        /// missing pilot or particle asset does not cause failure.
        /// </summary>
        private bool SpawnJet()
        {
            Model jetModel = new Model(jetModelName);
            if (!jetModel.IsValid || !jetModel.IsVehicle)
            {
                jetModel = new Model(VehicleHash.Lazer);
            }
            if (!jetModel.IsValid || !jetModel.IsVehicle)
            {
                jetModel = new Model(VehicleHash.Lazer);
            }
            
            jetModel.Request();
            int loadTimeout = Game.GameTime + 3000;
            while (!jetModel.IsLoaded && Game.GameTime < loadTimeout)
            {
                Script.Wait(0);
            }
            
            if (!jetModel.IsLoaded || !jetModel.IsVehicle)
            {
                return false;
            }
            
            // Spawns 700 m out at a random bearing and 2600 m up, capped at an absolute height of
            // 2700; a target at Z 300 gets 2400 m.
            float spawnAngle = (float)(rnd.NextDouble() * Math.PI * 2.0);
            float spawnDistance = 700f;
            float spawnHeight = 2600f;
            
            if ((targetPosition.Z + spawnHeight) > 2700f)
            {
                spawnHeight = 2700f - targetPosition.Z;
            }
            
            Vector3 spawnPos = targetPosition + new Vector3((float)Math.Cos(spawnAngle) * spawnDistance, (float)Math.Sin(spawnAngle) * spawnDistance, spawnHeight);
            
            jet = World.CreateVehicle(jetModel, spawnPos, 0f);
            if (jet == null || !jet.Exists())
            {
                return false;
            }
            
            jet.IsEngineRunning = true;
            // Invincible so the jet survives until Detonate explodes it.
            jet.IsInvincible = true;
            
            Function.Call(Hash.SET_VEHICLE_ENGINE_ON, jet, true, true, false);
            // Raising the speed limit keeps the velocity that Inbound sets from being clamped.
            Function.Call(Hash.SET_ENTITY_MAX_SPEED, jet, 10000f);
            Function.Call(Hash.CONTROL_LANDING_GEAR, jet, 3);
            
            if (jet.IsSeatFree(VehicleSeat.Driver))
            {
                Model pilotModel = new Model("s_m_y_pilot_01");
                pilotModel.Request();
                int pedLoadTimeout = Game.GameTime + 1500;
                while (!pilotModel.IsLoaded && Game.GameTime < pedLoadTimeout)
                {
                    Script.Wait(0);
                }
                
                // The pilot gets a temporary vehicle action and is then released to the game.
                Ped pilot = jet.CreatePedOnSeat(VehicleSeat.Driver, pilotModel);
                if (pilot != null)
                {
                    pilot.IsVisible = true;
                    Function.Call((Hash)0x54C7C4A94367717E, pilot, false, 4096, 0);
                    Function.Call(Hash.SET_FACIAL_IDLE_ANIM_OVERRIDE, pilot, "mood_angry_1", 0);
                    Function.Call(Hash.TASK_VEHICLE_TEMP_ACTION, pilot, jet, 9, 10000);
                    pilot.MarkAsNoLongerNeeded();
                }
                pilotModel.MarkAsNoLongerNeeded();
            }
            jetModel.MarkAsNoLongerNeeded();
            
            // If the core asset fails to load within 1.5 s, the jet still returns as spawned, just
            // without trails.
            Function.Call(Hash.REQUEST_NAMED_PTFX_ASSET, "core");
            int ptfxLoadTimeout = Game.GameTime + 1500;
            while (!Function.Call<bool>(Hash.HAS_NAMED_PTFX_ASSET_LOADED, "core") && Game.GameTime < ptfxLoadTimeout)
            {
                Script.Wait(0);
            }
            
            if (Function.Call<bool>(Hash.HAS_NAMED_PTFX_ASSET_LOADED, "core"))
            {
                // USE_PARTICLE_FX_ASSET applies only to the next particle call, so it is repeated
                // before each one.
                Function.Call(Hash.USE_PARTICLE_FX_ASSET, "core");
                jetPtfx1 = Function.Call<int>(Hash.START_PARTICLE_FX_LOOPED_ON_ENTITY, "veh_exhaust_spacecraft", jet, 0f, -6f, 0f, 0f, 0f, 0f, 40f, false, false, false);
                
                Function.Call(Hash.USE_PARTICLE_FX_ASSET, "core");
                jetPtfx3 = Function.Call<int>(Hash.START_PARTICLE_FX_LOOPED_ON_ENTITY, "ent_sht_flame", jet, 0f, -18f, 0f, 0f, 0f, 0f, 35f, false, false, false);
                
                Function.Call(Hash.USE_PARTICLE_FX_ASSET, "core");
                jetPtfx2 = Function.Call<int>(Hash.START_PARTICLE_FX_LOOPED_ON_ENTITY, "veh_heli_tail_fire", jet, 0f, 2f, 0f, 0f, 90f, 0f, 25f, false, false, false);
            }
            
            return true;
        }

        /// <summary>
        /// Waits up to 3 s for the model and returns silently if it never loads, leaving decoyJet
        /// as it was; callers check it before use. The decoy spawns 90 m to the player's right, 45
        /// m ahead and 10 m up, invisible and without collision, facing across toward the player's
        /// left.
        /// </summary>
        private void SpawnDecoyJet()
        {
            Model decoyModel = new Model("raiju");
            decoyModel.Request();
            int loadTimeout = Game.GameTime + 3000;
            while (!decoyModel.IsLoaded && Game.GameTime < loadTimeout)
            {
                Script.Wait(0);
            }
            
            if (!decoyModel.IsLoaded) return;
            
            Vector3 right = Game.Player.Character.RightVector;
            Vector3 fwd = Game.Player.Character.ForwardVector;
            Vector3 spawnPos = Game.Player.Character.Position + (right * 90f) + (fwd * 45f);
            spawnPos.Z = Game.Player.Character.Position.Z + 10f;
            
            decoyJet = World.CreateVehicle(decoyModel, spawnPos, 0f);
            if (decoyJet != null && decoyJet.Exists())
            {
                decoyJet.IsVisible = false;
                decoyJet.IsCollisionEnabled = false;
                decoyJet.IsEngineRunning = true;
                Function.Call(Hash.SET_VEHICLE_FLIGHT_NOZZLE_POSITION, decoyJet, 0f);
                Function.Call(Hash.SET_VEHICLE_ENGINE_ON, decoyJet, true, true, false);
                Vector3 lookDir = -right;
                decoyJet.Heading = Function.Call<float>(Hash.GET_HEADING_FROM_VECTOR_2D, lookDir.X, lookDir.Y);
                
                if (decoyJet.IsSeatFree(VehicleSeat.Driver))
                {
                    Model pilotModel = new Model("s_m_y_pilot_01");
                    decoyPilot = decoyJet.CreatePedOnSeat(VehicleSeat.Driver, pilotModel);
                    if (decoyPilot != null && decoyPilot.Exists())
                    {
                        // The pilot is persistent and invisible and ignores events, so it keeps
                        // flying the hidden decoy.
                        decoyPilot.IsPersistent = true;
                        decoyPilot.BlockPermanentEvents = true;
                        decoyPilot.IsInvincible = false;
                        decoyPilot.IsVisible = false;
                        Function.Call(Hash.TASK_VEHICLE_TEMP_ACTION, decoyPilot, decoyJet, 9, 20000);
                    }
                    pilotModel.MarkAsNoLongerNeeded();
                }
            }
            
            // Recorded even when creation failed, so the follow offset always matches the chosen
            // spawn point.
            decoyOffset = spawnPos - Game.Player.Character.Position;
            decoyModel.MarkAsNoLongerNeeded();
        }

        private void Detonate()
        {
            // Trails are removed first, before the jet is exploded and released.
            if (jetPtfx1 != 0)
            {
                Function.Call(Hash.REMOVE_PARTICLE_FX, jetPtfx1, false);
                jetPtfx1 = 0;
            }
            if (jetPtfx2 != 0)
            {
                Function.Call(Hash.REMOVE_PARTICLE_FX, jetPtfx2, false);
                jetPtfx2 = 0;
            }
            if (jetPtfx3 != 0)
            {
                Function.Call(Hash.REMOVE_PARTICLE_FX, jetPtfx3, false);
                jetPtfx3 = 0;
            }
            
            // Three blasts stack at the centre, four more sit 15 m out on the diagonals, and two
            // extra go in one corner and 15 m above.
            World.AddExplosion(targetPosition, (ExplosionType)82, 2000f, 10f);
            World.AddExplosion(targetPosition, (ExplosionType)82, 2000f, 5f);
            World.AddExplosion(targetPosition, (ExplosionType)82, 2000f, 5f);
            
            float offset = 15f;
            World.AddExplosion(targetPosition + new Vector3(offset, offset, 0f), (ExplosionType)82, 2000f, 3f);
            World.AddExplosion(targetPosition + new Vector3(-offset, offset, 0f), (ExplosionType)82, 2000f, 3f);
            World.AddExplosion(targetPosition + new Vector3(offset, -offset, 0f), (ExplosionType)82, 2000f, 3f);
            World.AddExplosion(targetPosition + new Vector3(-offset, -offset, 0f), (ExplosionType)82, 2000f, 3f);
            
            World.AddExplosion(targetPosition + new Vector3(-offset, -offset, 0f), (ExplosionType)68, 1000f, 10f);
            World.AddExplosion(targetPosition + new Vector3(0f, 0f, 15f), (ExplosionType)82, 1000f, 3f);

            // The shockwave reaches 1.5 × barrageRadius, which is 37.5 m at the default of 25.
            ApplyShockwave(targetPosition, barrageRadius * 1.5f, 60f, 40f);

            if (jet != null && jet.Exists())
            {
                // Invincibility is lifted so Explode can destroy the jet before it is released.
                jet.IsInvincible = false;
                jet.Explode();
                jet.MarkAsNoLongerNeeded();
                jet = null;
            }
            
            if (decoyPilot != null && decoyPilot.Exists()) decoyPilot.Delete();
            if (decoyJet != null && decoyJet.Exists())
            {
                decoyJet.Delete();
                decoyJet = null;
            }
            
            if (activeFlare != null && activeFlare.Exists())
            {
                activeFlare.Delete();
            }
            
            activeFlare = null;
            // Starts the 4500 ms wait before PostStrike shows its report.
            actionTime = Game.GameTime + 4500;
            currentState = StrikeState.PostStrike;
        }

        /// <summary>
        /// Ragdolls each living ped in range for 4000 ms and pushes both peds and vehicles away
        /// from the epicenter and upward with random spin. Example: a ped 10 m east gets direction
        /// (1,0,0.5), normalised to about (0.894,0,0.447); with outward 40 and upward 60 the added
        /// velocity is about (35.8, 0, 77.9).
        /// </summary>
        private void ApplyShockwave(Vector3 epicenter, float radius, float upwardForce, float outwardForce)
        {
            Ped[] peds = World.GetAllPeds();
            foreach (Ped ped in peds)
            {
                if (ped.IsAlive && ped.Position.DistanceTo(epicenter) <= radius)
                {
                    Function.Call(Hash.SET_PED_TO_RAGDOLL, ped, 4000, 4000, 3, false, false, false);
                    
                    Vector3 knockBack = (ped.Position - epicenter).Normalized;
                    // Fixing Z at 0.5 before renormalising gives every push the same upward tilt,
                    // whatever the height difference.
                    knockBack.Z = 0.5f;
                    knockBack.Normalize();
                    
                    ped.Velocity += knockBack * outwardForce + Vector3.WorldUp * upwardForce;
                    
                    // Peds get up to ±50 spin per axis, vehicles up to ±30.
                    Vector3 randomSpin = new Vector3((float)(rnd.NextDouble() * 100.0 - 50.0), (float)(rnd.NextDouble() * 100.0 - 50.0), (float)(rnd.NextDouble() * 100.0 - 50.0));
                    ped.RotationVelocity += randomSpin;
                }
            }
            
            Vehicle[] vehicles = World.GetAllVehicles();
            foreach (Vehicle veh in vehicles)
            {
                // The main jet is matched by handle and skipped, so the shockwave does not move
                // it.
                if (jet != null && jet.Exists() && veh.Handle == jet.Handle) continue;
                
                if (veh.Exists() && veh.Position.DistanceTo(epicenter) <= radius)
                {
                    Vector3 knockBack = (veh.Position - epicenter).Normalized;
                    knockBack.Z = 0.5f;
                    knockBack.Normalize();
                    
                    veh.Velocity += knockBack * outwardForce + Vector3.WorldUp * upwardForce;
                    
                    Vector3 randomSpin = new Vector3((float)(rnd.NextDouble() * 60.0 - 30.0), (float)(rnd.NextDouble() * 60.0 - 30.0), (float)(rnd.NextDouble() * 60.0 - 30.0));
                    veh.RotationVelocity += randomSpin;
                }
            }
        }

        /// <summary>
        /// Requests the texture dictionary and waits up to 1 s for it. It then posts a feed message
        /// with the given icon, or with the CHAR_MERRYWEATHER dictionary if loading failed. The
        /// dictionary is released and a text tone plays afterwards.
        /// </summary>
        private void SendSMS(string sender, string subject, string message, string dictName, string iconName)
        {
            Function.Call(Hash.REQUEST_STREAMED_TEXTURE_DICT, dictName, true);
            int dictTimeout = Game.GameTime + 1000;
            while (!Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, dictName) && Game.GameTime < dictTimeout)
            {
                Script.Wait(0);
            }
            
            Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, message);
            if (Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, dictName))
            {
                Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT, dictName, iconName, false, 0, sender, subject);
            }
            else
            {
                Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT, "CHAR_MERRYWEATHER", "CHAR_MERRYWEATHER", false, 0, sender, subject);
            }
            Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER, false, true);
            Function.Call(Hash.SET_STREAMED_TEXTURE_DICT_AS_NO_LONGER_NEEDED, dictName);
            Audio.PlaySoundFrontend("Text_Arrive_Tone", "Phone_SoundSet_Default");
        }
    }
}
