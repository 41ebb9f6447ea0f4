/*
 * Drives the player's horse-drawn chariot each frame from keyboard throttle and horizontal mouse
 * steering. Update runs a fixed sequence: it samples the terrain's texture weights to decide
 * on-road or off-road, moves energy up or down, picks a target speed, yaws the rigidbody, scores
 * airborne time, and then refreshes animations and hoof audio. FixedUpdate turns the current speed
 * into a forward step that is lifted so it never sinks below the sampled terrain. Other objects
 * call the public methods for nitro boosts, revives at the last arch, energy pickups, nudges and
 * projectile throws. Changes to speed, energy and off-road status are broadcast through GameEvents
 * rather than pushed to a HUD directly.
 */
using UnityEngine;
using TMPro;
using System.Linq;

public class PlayerMovement : MonoBehaviour
{
    [SerializeField] private float baseSpeed = 10f;
    [SerializeField] private float maxSpeed = 20f;
    [SerializeField] private float restingSpeed = 2f;
    [SerializeField] private float acceleration = 5f;
    [SerializeField] private float turnSpeed = 100f;
    [SerializeField] private float mouseSensitivity = 1.5f;
    [SerializeField] private float offRoadSpeedMultiplier = 0.6f;
    [SerializeField] private float baseMaxEnergy = 100f;
    [SerializeField] private float minSpeed;
    [SerializeField] private Terrain terrain;
    [SerializeField] private GameObject verutaPrefab;
    [SerializeField] private Transform verutaSpawnPoint;
    [SerializeField] private Animator[] horseAnimators;
    /// <summary>
    /// Respawn pose used by ResetForRevive. It stays at the world origin until UpdateLastArch first
    /// sets it.
    /// </summary>
    private Vector3 lastArchPosition = Vector3.zero;
    [SerializeField] private float baseEnergyDrainRate = 8f;
    [SerializeField] private float energyRegenRate = 5f;
    [SerializeField] private float energyDepletedDuration = 5f;
    [SerializeField] private float minEnergyDrainSpeed = 10f;
    private float maxEnergy;
    private float currentEnergy;
    private Rigidbody rb;
    private float currentSpeed;
    private bool isOffRoad;
    private float effectiveMaxSpeed;
    private bool isEnergyDepleted;
    private float energyDepletedTimer;
    private bool isSlowingDown;
    /// <summary>
    /// Seconds left during which FixedUpdate keeps the rigidbody's sideways velocity, so an
    /// external push is not cancelled at once. ApplyNudge sets it and Update counts it down.
    /// </summary>
    private float nudgeTimer;
    private float lastArchYRotation;
    private float lastArchTime;
    private bool isNitroatsActive;
    private float nitroatsTimer;
    private float nitroatsDuration;
    /// <summary>
    /// Speed during nitro. It is both the target and the upper clamp in HandleSpeed, above maxSpeed
    /// for the duration.
    /// </summary>
    private const float NITROATS_SPEED = 35f;
    /// <summary>
    /// Layer the GameObject switches to while nitro is active. defaultLayer holds the layer it
    /// returns to.
    /// </summary>
    private int nitroatsLayer = 10;
    private int defaultLayer;
    private bool isAirborne = false;
    /// <summary>
    /// True while in contact with a Bridge-tagged or Structures-layer collider. While it is set,
    /// the airborne test is suppressed, so driving over raised objects does not count as a jump.
    /// </summary>
    private bool isGroundedOnObject = false;
    private float airborneTime;
    private float gravitasTimer;
    private int airborneGravitasTotal = 0;
    private int airborneHPDamageTotal = 0;
    /// <summary>
    /// Every 0.2 seconds in the air adds 2 gravitas and deals 2 chariot HP damage. One full second
    /// airborne therefore gives 10 of each.
    /// </summary>
    private const float GRAVITAS_INTERVAL = 0.2f;
    private const int GRAVITAS_PER_INTERVAL = 2;
    private GameManager gameManager;
    [SerializeField] private ParticleSystem landingDust;
    [SerializeField] private ParticleSystem nitroFlameRight;
    [SerializeField] private ParticleSystem nitroFlameLeft;
    [SerializeField] private AudioSource audioSourceNitro;
    [SerializeField] private AudioClip nitroatsSound;
    [SerializeField] private AudioSource audioSourceTrot;
    [SerializeField] private AudioSource audioSourceGallop;
    [SerializeField] private AudioSource audioSourceMovement;
    [SerializeField] private AudioClip movementSound;
    [SerializeField] private AudioClip landingSound1;
    [SerializeField] private AudioClip landingSound2;
    [SerializeField] private AudioClip verutaFireSound;
    [SerializeField] private AudioClip wheelRepairSound;
    [SerializeField] private AudioClip horsesRestingSound;
    [SerializeField] private AudioSource audioSourceResting;
    [SerializeField] private RaceManager raceManager;
    private bool isInWater;
    private TMP_Text horsesRestingMessage;
    [SerializeField] private float minAnimationSpeed = 0.5f;
    [SerializeField] private float maxAnimationSpeed = 2f;
    [SerializeField] private float speedForMaxAnimation = 35f;
    private const float NORMAL_PITCH_SPEED = 20f;
    [SerializeField] private AudioSource audioSourceWind;
    [SerializeField] private AudioSource audioSourceVeruta;
    [SerializeField] private AudioClip windSound;
    [SerializeField] private float windDelay = 0.1f;
    private float windDelayTimer;
    private bool windSoundTriggered;
    /// <summary>
    /// Last state name sent to the animators. CrossFade is issued only when the newly chosen state
    /// differs from it.
    /// </summary>
    private string currentAnimationState;
    private bool isMoving;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        currentSpeed = baseSpeed;
        // Maximum energy comes from the upgrade singleton when one exists, otherwise from the
        // inspector default. Revives and nitro refill to this value.
        maxEnergy = UpgradeManager.Instance != null ? UpgradeManager.Instance.GetEnergyValue() : baseMaxEnergy;
        currentEnergy = maxEnergy;
        effectiveMaxSpeed = maxSpeed;
        isEnergyDepleted = false;
        isSlowingDown = false;
        energyDepletedTimer = 0f;
        nudgeTimer = 0f;
        // Starting the arch clock here means GetTimeSinceLastArch measures from scene start until
        // the first arch is recorded.
        lastArchTime = Time.time;
        // Remembered so DeactivateNitroats can restore the layer this object had before nitro
        // switched it.
        defaultLayer = gameObject.layer;
        nitroatsDuration = UpgradeManager.Instance != null ? UpgradeManager.Instance.GetNitroatsDuration() : 3f;
        // Normal driving uses discrete collision detection. ActivateNitroats switches to
        // continuous only for the fast boost phase.
        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
        gameManager = FindFirstObjectByType<GameManager>();
        raceManager = FindFirstObjectByType<RaceManager>();
        if (gameManager == null)
        {
            Debug.LogError("GameManager not found!");
        }
        if (raceManager == null)
        {
            Debug.LogError("RaceManager not found!");
        }

        // Initial values are broadcast so listeners start in step without waiting for the first
        // change.
        GameEvents.RaiseSpeedChanged(currentSpeed);
        GameEvents.RaiseEnergyChanged(currentEnergy);
        GameEvents.RaiseOffRoadStatusChanged(isOffRoad);

        // Animator Setup
        if (horseAnimators == null || horseAnimators.Length == 0)
        {
            // Fallback when nothing is assigned in the inspector: every Animator under the player,
            // including nested children, is treated as a horse.
            horseAnimators = GetComponentsInChildren<Animator>();
            if (horseAnimators == null || horseAnimators.Length == 0)
            {
                Debug.LogError("No horse animators found under Player! Please assign in Inspector.");
            }
            else
            {
                Debug.Log($"Found {horseAnimators.Length} horse animators: {string.Join(", ", horseAnimators.Select(a => a.gameObject.name))}");
            }
        }
        foreach (var animator in horseAnimators)
        {
            if (animator != null)
            {
                // Each horse starts on Idle01 at normalized time 0. currentAnimationState is set
                // to match just below.
                animator.Play("Idle01", 0, 0f);
                Debug.Log($"Initialized animator on {animator.gameObject.name}");
            }
            else
            {
                Debug.LogWarning("Null animator in horseAnimators array!");
            }
        }
        currentAnimationState = "Idle01";

        if (verutaPrefab == null || verutaSpawnPoint == null)
        {
            Debug.LogError("Veruta prefab or spawn point not assigned!");
        }
        if (landingDust == null)
        {
            Debug.LogError("LandingDust ParticleSystem not assigned!");
        }
        if (nitroFlameRight == null || nitroFlameLeft == null)
        {
            Debug.LogError("NitroFlame ParticleSystems not assigned!");
        }
        if (audioSourceNitro == null)
        {
            Debug.LogError("AudioSourceNitro not assigned!");
        }
        if (nitroatsSound == null)
        {
            Debug.LogError("NitroatsSound AudioClip not assigned!");
        }
        if (audioSourceTrot == null)
        {
            Debug.LogError("AudioSourceTrot not assigned!");
        }
        if (audioSourceGallop == null)
        {
            Debug.LogError("AudioSourceGallop not assigned!");
        }
        if (movementSound == null || landingSound1 == null || landingSound2 == null)
        {
            Debug.LogError("One or more sound AudioClips not assigned!");
        }
        if (verutaFireSound == null)
        {
            Debug.LogError("VerutaFireSound AudioClip not assigned!");
        }
        if (wheelRepairSound == null)
        {
            Debug.LogError("WheelRepairSound AudioClip not assigned!");
        }
        if (horsesRestingSound == null)
        {
            Debug.LogError("HorsesRestingSound AudioClip not assigned!");
        }
        if (audioSourceResting == null)
        {
            Debug.LogError("AudioSourceResting not assigned!");
        }
        if (audioSourceWind == null)
        {
            Debug.LogError("AudioSourceWind not assigned!");
        }
        if (windSound == null)
        {
            Debug.LogError("WindSound AudioClip not assigned!");
        }
        if (audioSourceVeruta == null)
        {
            Debug.LogError("AudioSourceVeruta not assigned!");
        }

        // Set up looped sounds
        audioSourceTrot.loop = true;
        audioSourceTrot.clip = movementSound;
        audioSourceResting.loop = true;
        audioSourceResting.clip = horsesRestingSound;
        audioSourceWind.loop = true;
        audioSourceWind.clip = windSound;
        if (audioSourceMovement != null)
        {
            audioSourceMovement.loop = true;
            audioSourceMovement.clip = movementSound;
        }

        gameObject.SetActive(true);
    }

    void Update()
    {
        float moveInput = 0f;
        // S is checked after W, so holding both keys gives -1 (slow down).
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) moveInput = 1f;
        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) moveInput = -1f;
        // Raw mouse delta, unsmoothed. With sensitivity 1.5, a delta of 2 gives a steer input of
        // 3.
        float steerInput = Input.GetAxisRaw("Mouse X") * mouseSensitivity;

        // The order matters. Terrain is checked first so energy, speed and nitro cancellation see
        // this frame's off-road flag. Energy runs before speed so a depletion starting this frame
        // caps the speed in the same frame.
        CheckTerrain();
        HandleEnergy();
        HandleSpeed(moveInput);
        HandleSteering(steerInput);
        HandleAirborneGravitas();

        if (nudgeTimer > 0)
        {
            nudgeTimer -= Time.deltaTime;
        }

        if (isNitroatsActive)
        {
            nitroatsTimer -= Time.deltaTime;
            // Leaving the road ends nitro at once, even with time left on the boost.
            if (isOffRoad || nitroatsTimer <= 0f)
            {
                DeactivateNitroats();
                GameEvents.RaiseSpeedChanged(currentSpeed);
            }
        }

        UpdateHorseAnimations();
        UpdateMovementSound();
    }

    private void HandleEnergy()
    {
        // Nitro holds energy at maximum and skips both drain and depletion for its whole duration.
        if (isNitroatsActive)
        {
            currentEnergy = maxEnergy;
            GameEvents.RaiseEnergyChanged(currentEnergy);
            return;
        }

        // Resting phase. It always lasts energyDepletedDuration seconds, whatever the energy
        // reaches. With the defaults, 5 seconds at 5 per second brings energy back to 25 before
        // driving resumes.
        if (isEnergyDepleted)
        {
            energyDepletedTimer -= Time.deltaTime;
            currentEnergy += energyRegenRate * Time.deltaTime;
            currentEnergy = Mathf.Clamp(currentEnergy, 0f, maxEnergy);

            if (energyDepletedTimer <= 0f)
            {
                isEnergyDepleted = false;
                // Lifting the cap back to maxSpeed is what lets HandleSpeed accelerate again after
                // the rest.
                effectiveMaxSpeed = maxSpeed;
                if (horsesRestingMessage != null)
                {
                    gameManager.GetMessagePoolManager().ReturnText(horsesRestingMessage);
                    horsesRestingMessage = null;
                }
                if (audioSourceResting != null && audioSourceResting.isPlaying)
                {
                    audioSourceResting.Stop();
                }
            }

            GameEvents.RaiseEnergyChanged(currentEnergy);
            return;
        }

        float previousEnergy = currentEnergy;
        // Drain scales with the fraction of the current cap in use. At speed 15 with a cap of 20
        // and a rate of 8, energy falls by 6 per second. At or below minEnergyDrainSpeed (10 by
        // default), including cruising at baseSpeed 10, energy regenerates instead.
        if (currentSpeed > minEnergyDrainSpeed)
        {
            float speedRatio = currentSpeed / effectiveMaxSpeed;
            currentEnergy -= baseEnergyDrainRate * speedRatio * Time.deltaTime;
        }
        else
        {
            currentEnergy += energyRegenRate * Time.deltaTime;
        }
        currentEnergy = Mathf.Clamp(currentEnergy, 0f, maxEnergy);

        // The energy event is raised only when the value actually moves. A full tank sitting at
        // the clamp stays silent.
        if (currentEnergy != previousEnergy)
        {
            GameEvents.RaiseEnergyChanged(currentEnergy);
        }

        if (currentEnergy <= 0f && !isEnergyDepleted)
        {
            isEnergyDepleted = true;
            energyDepletedTimer = energyDepletedDuration;
            // Dropping the cap to restingSpeed makes the clamp in HandleSpeed cut the speed
            // straight down to it, rather than easing down at the acceleration rate.
            effectiveMaxSpeed = restingSpeed;
            if (horsesRestingMessage == null && gameManager != null)
            {
                // A pooled text element is borrowed and restyled as the resting banner. It is
                // handed back to the pool when the rest ends or on revive.
                horsesRestingMessage = gameManager.GetMessagePoolManager().GetBoostText();
                horsesRestingMessage.text = "Horses resting!";
                horsesRestingMessage.color = new Color(1f, 0f, 0f, 0.7f);
                horsesRestingMessage.fontSize = 48f;
                horsesRestingMessage.fontStyle = FontStyles.Bold;
                horsesRestingMessage.rectTransform.anchoredPosition3D = new Vector3(0f, 400f, 0f);
                horsesRestingMessage.alpha = 0.7f;
                horsesRestingMessage.gameObject.SetActive(true);
            }
            if (audioSourceResting != null && !audioSourceResting.isPlaying)
            {
                audioSourceResting.Play();
            }
        }
    }

    private void HandleSpeed(float moveInput)
    {
        float previousSpeed = currentSpeed;
        float targetSpeed;

        if (isNitroatsActive)
        {
            // Nitro sets the speed directly instead of easing toward it. The clamp below uses the
            // nitro speed as its ceiling.
            targetSpeed = NITROATS_SPEED;
            currentSpeed = targetSpeed;
        }
        else if (isEnergyDepleted)
        {
            targetSpeed = restingSpeed;
            Debug.Log($"Energy depleted - Target speed set to restingSpeed: {restingSpeed}");
        }
        else if (isOffRoad)
        {
            // Off-road ignores throttle input. The target is a fixed fraction of maxSpeed: 20 ×
            // 0.6 = 12 with the defaults.
            targetSpeed = maxSpeed * offRoadSpeedMultiplier;
        }
        else
        {
            targetSpeed = baseSpeed;
            if (moveInput > 0f)
            {
                targetSpeed = effectiveMaxSpeed;
            }
            else if (moveInput < 0f)
            {
                targetSpeed = minSpeed;
            }
            else
            {
                // With no key held, the target equals the current speed, so the chariot keeps
                // whatever speed it has.
                targetSpeed = currentSpeed;
            }
        }

        if (!isNitroatsActive)
        {
            // Speed moves toward the target by at most acceleration × deltaTime per frame. At 5
            // per second, going from baseSpeed 10 to maxSpeed 20 takes 2 seconds.
            currentSpeed = Mathf.MoveTowards(currentSpeed, targetSpeed, acceleration * Time.deltaTime);
        }
        // The final clamp keeps the speed within [minSpeed, cap]. Here the cap is the nitro speed
        // during a boost, otherwise effectiveMaxSpeed, which falls to restingSpeed while energy is
        // depleted.
        currentSpeed = Mathf.Clamp(currentSpeed, minSpeed, isNitroatsActive ? NITROATS_SPEED : effectiveMaxSpeed);
        if (currentSpeed != previousSpeed)
        {
            GameEvents.RaiseSpeedChanged(currentSpeed);
        }
    }

    private void HandleSteering(float steerInput)
    {
        // Yaw in degrees for this frame. With a steer input of 3, a turnSpeed of 100 and a
        // 0.016-second frame, the chariot turns 4.8 degrees.
        float turn = steerInput * turnSpeed * Time.deltaTime;
        Quaternion rotation = Quaternion.Euler(0f, turn, 0f);
        // Rotating through the rigidbody applies the turn within the physics step. FixedUpdate
        // zeroes angular velocity, so this is the only source of rotation.
        rb.MoveRotation(rb.rotation * rotation);
    }

    private void CheckTerrain()
    {
        bool wasOffRoad = isOffRoad;
        // The position relative to the terrain origin is divided by the terrain size to get 0–1
        // coordinates, then scaled to alphamap texels. For example, x = 500 on a 1000-wide terrain
        // with a 512-wide alphamap gives column 256.
        Vector3 playerPos = transform.position - terrain.transform.position;
        Vector3 mapPos = new Vector3(
            playerPos.x / terrain.terrainData.size.x,
            0,
            playerPos.z / terrain.terrainData.size.z
        );
        int mapX = (int)(mapPos.x * terrain.terrainData.alphamapWidth);
        int mapZ = (int)(mapPos.z * terrain.terrainData.alphamapHeight);
        // Any position beyond the terrain's alphamap counts as off-road.
        if (mapX < 0 || mapX >= terrain.terrainData.alphamapWidth || mapZ < 0 || mapZ >= terrain.terrainData.alphamapHeight)
        {
            isOffRoad = true;
        }
        else
        {
            float[,,] alphamaps = terrain.terrainData.GetAlphamaps(mapX, mapZ, 1, 1);
            // Texture layer index 1 is treated as road. Under 50% road weight at the sampled texel
            // counts as off-road.
            isOffRoad = alphamaps[0, 0, 1] < 0.5f;
        }
        if (isOffRoad != wasOffRoad)
        {
            GameEvents.RaiseOffRoadStatusChanged(isOffRoad);
        }
    }

    private void HandleAirborneGravitas()
    {
        // Ground height is the terrain's sampled height plus the terrain object's own Y. Without a
        // terrain, the player's own Y is used, which makes the test below false.
        float terrainHeight = terrain != null ? terrain.SampleHeight(transform.position) + terrain.transform.position.y : transform.position.y;
        bool wasAirborne = isAirborne;
        // Airborne means the transform sits more than 1.2 units above the ground (a 1-unit offset
        // plus a 0.2 margin), while not resting on a bridge or structure and not in water.
        isAirborne = (transform.position.y - 1f > terrainHeight + 0.2f) && !isGroundedOnObject && !isInWater;

        if (isAirborne)
        {
            airborneTime += Time.deltaTime;
            gravitasTimer += Time.deltaTime;

            if (!windSoundTriggered)
            {
                windDelayTimer += Time.deltaTime;
                // Wind starts only after windDelay seconds of continuous air time, so short hops
                // stay silent. windSoundTriggered prevents repeated Play calls.
                if (windDelayTimer >= windDelay && audioSourceWind != null && windSound != null)
                {
                    audioSourceWind.Play();
                    windSoundTriggered = true;
                    Debug.Log("Wind sound started");
                }
            }

            // A loop rather than an if, so a long frame still awards every elapsed interval. A
            // 0.5-second frame pays out two intervals and carries 0.1 seconds forward.
            while (gravitasTimer >= GRAVITAS_INTERVAL)
            {
                if (gameManager == null)
                {
                    return;
                }
                airborneGravitasTotal += GRAVITAS_PER_INTERVAL;
                airborneHPDamageTotal += GRAVITAS_PER_INTERVAL;
                gameManager.AddAirborneGravitas(GRAVITAS_PER_INTERVAL);
                if (raceManager != null)
                {
                    // The false argument is passed to the race manager unchanged. Each interval
                    // removes the same 2 points that were added to gravitas.
                    raceManager.ReduceChariotHP(GRAVITAS_PER_INTERVAL, false);
                }
                gravitasTimer -= GRAVITAS_INTERVAL;
            }
        }
        else if (wasAirborne && !isAirborne)
        {
            // This branch runs only on the frame of touchdown. It plays the landing effects,
            // reports the accumulated HP damage once, and then clears the per-jump totals.
            if (landingDust != null)
            {
                landingDust.Play();
            }
            if (audioSourceNitro != null && landingSound1 != null)
            {
                Debug.Log("Playing landingSound1 on audioSourceNitro");
                audioSourceNitro.PlayOneShot(landingSound1);
            }
            else
            {
                Debug.LogError("audioSourceNitro or landingSound1 not assigned!");
            }
            if (audioSourceGallop != null && landingSound2 != null)
            {
                Debug.Log("Playing landingSound2 on audioSourceGallop");
                audioSourceGallop.PlayOneShot(landingSound2);
            }
            else
            {
                Debug.LogError("audioSourceGallop or landingSound2 not assigned!");
            }
            if (airborneHPDamageTotal > 0)
            {
                // Shown only if the jump lasted at least one full interval, so very short hops
                // produce no message.
                GameEvents.RaiseBoostMessage($"Total HP Damage: -{airborneHPDamageTotal}");
            }
            airborneTime = 0f;
            gravitasTimer = 0f;
            airborneGravitasTotal = 0;
            airborneHPDamageTotal = 0;

            if (windSoundTriggered && audioSourceWind != null && audioSourceWind.isPlaying)
            {
                audioSourceWind.Stop();
                windSoundTriggered = false;
                windDelayTimer = 0f;
                Debug.Log("Wind sound stopped");
            }
        }
    }

    public void ThrowVeruta()
    {
        // The remaining throw count is persisted in PlayerPrefs and defaults to 3 when the key is
        // absent. It is decremented and saved before any projectile is spawned.
        int verutaCount = PlayerPrefs.GetInt("VerutaCount", 3);
        Debug.Log($"ThrowVeruta called, verutaCount before: {verutaCount}");
        if (verutaCount > 0)
        {
            verutaCount--;
            PlayerPrefs.SetInt("VerutaCount", verutaCount);
            PlayerPrefs.Save();
            GameEvents.RaiseBoostMessage("Veruta Used!");
            UpdateVerutaText(verutaCount);
            if (audioSourceVeruta != null && verutaFireSound != null)
            {
                Debug.Log("Veruta fired - playing sound");
                audioSourceVeruta.PlayOneShot(verutaFireSound);
            }
            else
            {
                Debug.LogError("audioSourceVeruta or verutaFireSound not assigned!");
            }

            // One throw launches several projectiles when the upgrade allows it, all from the same
            // spawn position.
            int projectileCount = UpgradeManager.Instance != null ? UpgradeManager.Instance.GetVerutaCount() : 1;
            Quaternion playerRotation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
            // The spawn point's local position is rotated by the player's transform and added to
            // the player position to get the world launch point.
            Vector3 spawnPosition = transform.position + transform.TransformDirection(verutaSpawnPoint != null ? verutaSpawnPoint.localPosition : Vector3.zero);

            for (int i = 0; i < projectileCount; i++)
            {
                float angle = 0f;
                if (projectileCount > 1)
                {
                    // This fans the projectiles symmetrically, 10 degrees apart. Three projectiles
                    // give -10, 0 and +10 degrees; two give -5 and +5.
                    angle = (i - (projectileCount - 1) / 2f) * 10f;
                }
                Quaternion rotation = playerRotation * Quaternion.Euler(0f, angle, 0f);
                Vector3 shootDir = rotation * Vector3.forward;
                GameObject projectile = Instantiate(verutaPrefab, spawnPosition, rotation);
                Rigidbody projectileRb = projectile.GetComponent<Rigidbody>();
                projectile.transform.forward = shootDir;
                // Each projectile flies at 50 units per second along its own fan direction and is
                // destroyed after 5 seconds whether it hits anything or not.
                projectileRb.linearVelocity = shootDir * 50f;
                Destroy(projectile, 5f);
            }
            Debug.Log($"Veruta thrown, verutaCount after: {verutaCount}");
        }
        else
        {
            GameEvents.RaiseBoostMessage("No More Veruta!");
        }
    }

    void FixedUpdate()
    {
        // Forward displacement for one physics step. At speed 20 with a 0.02-second step, that is
        // 0.4 units.
        Vector3 forward = transform.forward * currentSpeed * Time.fixedDeltaTime;
        Vector3 targetPosition = rb.position + forward;
        Vector3 midPoint = rb.position + forward * 0.5f;
        Vector3 futurePoint = targetPosition + transform.forward * 0.5f;
        float playerTerrainHeight = terrain != null ? terrain.SampleHeight(rb.position) + terrain.transform.position.y : rb.position.y;
        float midTerrainHeight = terrain != null ? terrain.SampleHeight(midPoint) + terrain.transform.position.y : midPoint.y;
        float targetTerrainHeight = terrain != null ? terrain.SampleHeight(targetPosition) + terrain.transform.position.y : targetPosition.y;
        float futureTerrainHeight = terrain != null ? terrain.SampleHeight(futurePoint) + terrain.transform.position.y : futurePoint.y;
        // The terrain is sampled at the current position, the halfway point, the destination, and
        // 0.5 units past the destination. The highest of these plus 0.5 becomes the floor, so the
        // chariot rides up slopes before reaching them.
        float maxTerrainHeight = Mathf.Max(playerTerrainHeight, midTerrainHeight, targetTerrainHeight, futureTerrainHeight) + 0.5f;
        if (isNitroatsActive)
        {
            if (targetPosition.y < maxTerrainHeight)
            {
                // The step can only be raised, never lowered. Descending is left to the
                // rigidbody's own vertical motion.
                targetPosition.y = maxTerrainHeight;
            }
        }
        else
        {
            if (targetPosition.y < maxTerrainHeight)
            {
                targetPosition.y = maxTerrainHeight;
            }
        }
        rb.MovePosition(targetPosition);
        // Outside a nudge, horizontal velocity is reduced to its component along the facing
        // direction. Vertical velocity is kept, so gravity and falls still act while sideways
        // sliding is removed.
        if (nudgeTimer <= 0)
        {
            Vector3 currentVelocity = rb.linearVelocity;
            Vector3 forwardVelocity = Vector3.Project(
                Vector3.ProjectOnPlane(currentVelocity, Vector3.up),
                transform.forward
            );
            rb.linearVelocity = forwardVelocity + Vector3.up * currentVelocity.y;
        }
        // Clearing angular velocity stops collisions from spinning the chariot, leaving yaw to
        // HandleSteering alone.
        rb.angularVelocity = Vector3.zero;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Entering a Water-layer trigger counts only if texture layer index 2 has more than 50%
        // weight at the player's texel. A trigger over non-water ground, or outside the terrain,
        // leaves isInWater unchanged.
        if (other.gameObject.layer == LayerMask.NameToLayer("Water"))
        {
            Vector3 playerPos = transform.position - terrain.transform.position;
            Vector3 mapPos = new Vector3(
                playerPos.x / terrain.terrainData.size.x,
                0,
                playerPos.z / terrain.terrainData.size.z
            );
            int mapX = (int)(mapPos.x * terrain.terrainData.alphamapWidth);
            int mapZ = (int)(mapPos.z * terrain.terrainData.alphamapHeight);
            if (mapX >= 0 && mapX < terrain.terrainData.alphamapWidth && mapZ >= 0 && mapZ < terrain.terrainData.alphamapHeight)
            {
                float[,,] alphamaps = terrain.terrainData.GetAlphamaps(mapX, mapZ, 1, 1);
                if (alphamaps[0, 0, 2] > 0.5f)
                {
                    isInWater = true;
                    Debug.Log($"Entered water at {transform.position}, terrain confirmed water texture");
                }
                else
                {
                    Debug.Log($"Entered water trigger at {transform.position}, but terrain is not water");
                }
            }
            else
            {
                Debug.Log($"Entered water trigger at {transform.position}, but outside terrain bounds");
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Water"))
        {
            // Exit clears the flag without the texture check that entry uses.
            isInWater = false;
            Debug.Log($"Exited water at {transform.position}");
        }
    }

    private void OnCollisionStay(Collision collision)
    {
        // While this contact holds, the chariot is treated as grounded. OnCollisionExit clears the
        // flag for the same tag or layer.
        if (collision.gameObject.CompareTag("Bridge") || collision.gameObject.layer == LayerMask.NameToLayer("Structures"))
        {
            isGroundedOnObject = true;
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.CompareTag("Bridge") || collision.gameObject.layer == LayerMask.NameToLayer("Structures"))
        {
            isGroundedOnObject = false;
        }
    }

    public bool IsOffRoad()
    {
        return isOffRoad;
    }

    public float GetCurrentSpeed()
    {
        return currentSpeed;
    }

    public float GetCurrentEnergy()
    {
        return currentEnergy;
    }

    public bool IsEnergyDepleted()
    {
        return isEnergyDepleted;
    }

    /// <summary>
    /// The energy event and the message both fire even when the clamp absorbs part of the amount.
    /// At 90 of 100 energy, adding 25 leaves 100 but still shows "Energy +25".
    /// </summary>
    public void AddEnergy(float amount)
    {
        currentEnergy += amount;
        currentEnergy = Mathf.Clamp(currentEnergy, 0f, maxEnergy);
        GameEvents.RaiseEnergyChanged(currentEnergy);
        GameEvents.RaiseBoostMessage($"Energy +{amount:F0}");
    }

    public float GetMinSpeed()
    {
        return minSpeed;
    }

    public void SetCurrentSpeed(float speed)
    {
        // The clamp uses effectiveMaxSpeed, so during a rest the requested speed is capped at
        // restingSpeed.
        currentSpeed = Mathf.Clamp(speed, minSpeed, effectiveMaxSpeed);
        GameEvents.RaiseSpeedChanged(currentSpeed);
    }

    public void ApplyNudge()
    {
        // For half a second, FixedUpdate leaves sideways velocity alone so the push can take
        // effect.
        nudgeTimer = 0.5f;
    }

    public Vector3 GetLastArchPosition()
    {
        return lastArchPosition;
    }

    public float GetLastArchYRotation()
    {
        return lastArchYRotation;
    }

    public void UpdateLastArch(Vector3 position, float yRotation)
    {
        // Records the pose and the time used by revives and by GetTimeSinceLastArch.
        lastArchPosition = position;
        lastArchYRotation = yRotation;
        lastArchTime = Time.time;
        Debug.Log($"Last arch set - Position: {lastArchPosition}, YRot: {yRotation}");
    }

    public float GetTimeSinceLastArch()
    {
        return Time.time - lastArchTime;
    }

    /// <summary>
    /// Restores a fresh state at the last arch: full energy, base speed, no nitro, cleared jump
    /// totals, and stopped resting and wind loops. Facing is set from the recorded yaw before the
    /// position is set.
    /// </summary>
    public void ResetForRevive()
    {
        currentEnergy = maxEnergy;
        isEnergyDepleted = false;
        isSlowingDown = false;
        energyDepletedTimer = 0f;
        if (horsesRestingMessage != null)
        {
            gameManager.GetMessagePoolManager().ReturnText(horsesRestingMessage);
            horsesRestingMessage = null;
        }
        effectiveMaxSpeed = maxSpeed;
        currentSpeed = baseSpeed;
        // Zeroing the rigidbody's velocity means momentum from before the revive does not carry
        // over.
        rb.linearVelocity = Vector3.zero;
        transform.rotation = Quaternion.Euler(0f, lastArchYRotation, 0f);
        if (isNitroatsActive)
        {
            // Deactivation also restores the layer, the collision mode and the flame effects, not
            // just the flag.
            DeactivateNitroats();
        }
        airborneTime = 0f;
        gravitasTimer = 0f;
        airborneGravitasTotal = 0;
        airborneHPDamageTotal = 0;
        transform.position = lastArchPosition;
        Debug.Log($"Player revived at position: {lastArchPosition}, AudioSource enabled: {audioSourceNitro.enabled}");
        gameObject.SetActive(true);
        GameEvents.RaiseEnergyChanged(currentEnergy);
        GameEvents.RaiseSpeedChanged(currentSpeed);
        if (audioSourceResting != null && audioSourceResting.isPlaying)
        {
            audioSourceResting.Stop();
        }
        if (windSoundTriggered && audioSourceWind != null && audioSourceWind.isPlaying)
        {
            audioSourceWind.Stop();
            windSoundTriggered = false;
            windDelayTimer = 0f;
        }

        // Restart hay wagon sounds
        HayWagonController[] wagons = FindObjectsByType<HayWagonController>(FindObjectsSortMode.None);
        foreach (var wagon in wagons)
        {
            if (wagon != null)
            {
                wagon.OnPlayerRevive();
                Debug.Log($"Restarted sound for {wagon.gameObject.name}");
            }
        }
    }

    public bool ActivateNitroats()
    {
        // A boost starts only when none is running, the chariot is on the road and energy is not
        // depleted. It returns false in each of those cases and true on success.
        if (!isNitroatsActive && !isOffRoad && !isEnergyDepleted)
        {
            isNitroatsActive = true;
            nitroatsTimer = nitroatsDuration;
            // The layer switch and continuous collision detection last exactly as long as the
            // boost; DeactivateNitroats reverts both.
            gameObject.layer = nitroatsLayer;
            currentSpeed = NITROATS_SPEED;
            // Energy is refilled on activation and held at maximum by HandleEnergy for the rest of
            // the boost.
            currentEnergy = maxEnergy;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            Debug.Log("Nitroats activated - playing flames");
            if (nitroFlameRight != null)
            {
                nitroFlameRight.Play();
            }
            if (nitroFlameLeft != null)
            {
                nitroFlameLeft.Play();
            }
            if (audioSourceNitro != null && nitroatsSound != null)
            {
                audioSourceNitro.PlayOneShot(nitroatsSound);
            }
            GameEvents.RaiseSpeedChanged(currentSpeed);
            GameEvents.RaiseEnergyChanged(currentEnergy);
            GameEvents.RaiseBoostMessage("Nitroats Used! Speed Boost + Invulnerability");
            if (audioSourceResting != null && audioSourceResting.isPlaying)
            {
                audioSourceResting.Stop();
            }
            return true;
        }
        else
        {
            Debug.Log($"Nitroats not activated - isNitroatsActive: {isNitroatsActive}, isOffRoad: {isOffRoad}");
            return false;
        }
    }

    private void DeactivateNitroats()
    {
        isNitroatsActive = false;
        gameObject.layer = defaultLayer;
        // currentSpeed is not reduced here. It stays at the nitro speed until the next HandleSpeed
        // clamps it to maxSpeed.
        effectiveMaxSpeed = maxSpeed;
        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
        if (nitroFlameRight != null)
        {
            nitroFlameRight.Stop();
        }
        if (nitroFlameLeft != null)
        {
            nitroFlameLeft.Stop();
        }
    }

    private void UpdateHorseAnimations()
    {
        if (horseAnimators == null || horseAnimators.Length == 0)
        {
            Debug.LogError("No horse animators assigned!");
            return;
        }

        float absoluteSpeed = Mathf.Abs(currentSpeed);
        string newState;

        // Idle is chosen at near-zero speed, and also in the air or in water regardless of speed.
        // Up to baseSpeed the horses trot; above it they gallop.
        if (absoluteSpeed <= 0.1f || isAirborne || isInWater)
        {
            newState = "Idle01";
        }
        else if (absoluteSpeed <= baseSpeed)
        {
            newState = "Trot";
        }
        else
        {
            newState = "Gallop";
        }

        Debug.Log($"Speed: {absoluteSpeed}, New State: {newState}, Current State: {currentAnimationState}");

        if (newState != currentAnimationState)
        {
            foreach (var animator in horseAnimators)
            {
                if (animator != null && animator.enabled)
                {
                    try
                    {
                        // A 0.2-second crossfade on layer 0. It is issued only on a state change,
                        // so a running transition is not restarted every frame.
                        animator.CrossFade(newState, 0.2f, 0);
                        Debug.Log($"Animator on {animator.gameObject.name} transitioned to {newState}");
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError($"Failed to play animation {newState} on {animator.gameObject.name}: {e.Message}");
                    }
                }
                else
                {
                    Debug.LogWarning($"Animator on {animator?.gameObject.name ?? "null"} is {(animator == null ? "null" : "disabled")}");
                }
            }
            currentAnimationState = newState;
        }

        // Playback rate scales with speed. With minSpeed 0 and the defaults, speed 17.5 gives a
        // normalized value of 0.5 and an animator speed of 1.25; speeds of 35 and above give 2.
        float normalizedSpeed = Mathf.Clamp01((absoluteSpeed - minSpeed) / (speedForMaxAnimation - minSpeed));
        float animSpeed = Mathf.Lerp(minAnimationSpeed, maxAnimationSpeed, normalizedSpeed);
        foreach (var animator in horseAnimators)
        {
            if (animator != null && animator.enabled)
            {
                animator.speed = animSpeed;
                Debug.Log($"Animator on {animator.gameObject.name} - Animation Speed: {animSpeed}, Playing: {animator.GetCurrentAnimatorStateInfo(0).IsName(newState)}");
            }
        }
    }

    private void UpdateMovementSound()
    {
        // After the race ends, this method makes no audio changes, so a stop issued elsewhere is
        // not undone by the next frame.
        var rm = FindFirstObjectByType<RaceManager>();
        if (rm != null && rm.IsRaceEnded())
        {
            return; // Don't update movement sound if race has ended
        }

        bool shouldPlay = currentSpeed > 0f && !isAirborne;
        // Play and Stop fire only when the moving state flips. Calling Play on a looping source
        // every frame would restart the clip.
        if (shouldPlay && !isMoving)
        {
            isMoving = true;
            audioSourceTrot.Play();
        }
        else if (!shouldPlay && isMoving)
        {
            isMoving = false;
            audioSourceTrot.Stop();
        }

        if (isMoving)
        {
            float pitch;
            // Pitch stays at 1 up to speed 10, then rises 0.1 per unit. Speed 20 gives pitch 2,
            // and the nitro speed of 35 gives 3.5.
            if (currentSpeed <= 10f)
            {
                pitch = 1f;
            }
            else
            {
                pitch = 1f + (currentSpeed - 10f) * 0.1f;
            }
            audioSourceTrot.pitch = pitch;
        }
    }

    public bool IsNitroatsActive()
    {
        return isNitroatsActive;
    }

    public void PlayWheelRepairSound()
    {
        // The repair clip is routed through the nitro audio source as a one-shot, so it layers
        // over whatever that source is already playing.
        if (audioSourceNitro != null && wheelRepairSound != null)
        {
            Debug.Log("Wheel repair - playing sound");
            audioSourceNitro.PlayOneShot(wheelRepairSound);
        }
        else
        {
            Debug.LogError("audioSourceNitro or wheelRepairSound not assigned!");
        }
    }

    public AudioClip GetVerutaFireSound()
    {
        return verutaFireSound;
    }

    public AudioClip GetWheelRepairSound()
    {
        return wheelRepairSound;
    }

    private void UpdateVerutaText(int count)
    {
        Debug.Log($"UpdateVerutaText called with count: {count}");
        // The HUD is looked up on each call rather than cached; with no HUDManager in the scene,
        // nothing is updated.
        HUDManager hudManager = FindFirstObjectByType<HUDManager>();
        if (hudManager != null)
        {
            hudManager.UpdateVerutaText(count);
        }
    }

    void OnDestroy()
    {
        Debug.Log("PlayerMovement destroyed");
    }

    /// <summary>
    /// Stops all four movement loops and clears both flags. UpdateMovementSound will start the trot
    /// loop again on a later frame if the chariot is moving and the race has not ended.
    /// </summary>
    public void StopMovementSound()
    {
        if (audioSourceTrot != null && audioSourceTrot.isPlaying)
        {
            audioSourceTrot.Stop();
        }
        if (audioSourceGallop != null && audioSourceGallop.isPlaying)
        {
            audioSourceGallop.Stop();
        }
        if (audioSourceWind != null && audioSourceWind.isPlaying)
        {
            audioSourceWind.Stop();
        }
        if (audioSourceMovement != null && audioSourceMovement.isPlaying)
        {
            audioSourceMovement.Stop();
        }
        isMoving = false;
        windSoundTriggered = false;
    }
}
