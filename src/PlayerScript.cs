using UnityEngine;

/// <summary>
/// The runner on each characters/CHA_<id> prefab. While active it runs forward at its character's
/// speed, turns in steps of 90 degrees and hands each new 40-unit cell to GameConfig.HandleWaterMap;
/// when CameraFollow is set it keeps the main camera on itself.
/// </summary>
public class PlayerScript : MonoBehaviour
{
	// Headings: DIR_UP runs +z, DIR_RIGHT +x, DIR_DOWN -z and DIR_LEFT -x.
	public const string DIR_UP = "DIR_UP";
	public const string DIR_DOWN = "DIR_DOWN";
	public const string DIR_LEFT = "DIR_LEFT";
	public const string DIR_RIGHT = "DIR_RIGHT";

	// Clockwise, so the index times 90 is the heading's Y rotation.
	private static string[] Headings = new string[] {DIR_UP, DIR_RIGHT, DIR_DOWN, DIR_LEFT};

	public int characterId;
	public CharacterData data;
	public string chaDirection = DIR_UP;

	public bool Owned;
	public bool IsActive;
	public bool IsDead;
	public bool CameraFollow;
	public bool Invinsible;

	public float currentSpeed;

	private Vector3 cameraOffset = new Vector3(-60f, 100f, -60f);
	private bool boosted;
	private int cellX, cellZ;

	private CharacterAnim anim;
	private MeshRenderer body;

	void Awake()
	{
		anim = GetComponent<CharacterAnim>();
		body = transform.FindChild("body").GetComponent<MeshRenderer>();
	}

	void Update()
	{
		if (!IsActive || IsDead) return;

		// Speed lost on smashing comes back at obsRecovery a second.
		currentSpeed = Mathf.Min(data.speed, currentSpeed + data.obsRecovery * Time.deltaTime);
		float speed = boosted ? currentSpeed * 1.5f : currentSpeed;
		transform.Translate(Vector3.forward * speed * Time.deltaTime);

		int x = Mathf.RoundToInt(transform.position.x / GameConfig.TileSize);
		int z = Mathf.RoundToInt(transform.position.z / GameConfig.TileSize);
		if (x != cellX || z != cellZ)
		{
			cellX = x;
			cellZ = z;
			GameConfig.HandleWaterMap(x, z, new Vector3(x * GameConfig.TileSize, 0, z * GameConfig.TileSize));
		}
	}

	void LateUpdate()
	{
		if (!CameraFollow || Camera.main == null) return;

		Camera.main.transform.position = transform.position + cameraOffset + ElretroEngine.i.cameraShake;
	}

	public void StartMoving()
	{
		currentSpeed = data.speed;
		cellX = Mathf.RoundToInt(transform.position.x / GameConfig.TileSize);
		cellZ = Mathf.RoundToInt(transform.position.z / GameConfig.TileSize);
		anim.Move();
	}

	/// <summary>
	/// Turns 90 degrees to the left or right of the current heading.
	/// </summary>
	public void TurnDir(string dir)
	{
		int index = System.Array.IndexOf(Headings, chaDirection);
		index += dir == DIR_LEFT ? 3 : 1;
		ChangeDir(Headings[index % 4]);
	}

	/// <summary>
	/// Sets the heading; the empty string is "no swipe" and changes nothing.
	/// </summary>
	public void ChangeDir(string dir)
	{
		if (dir == string.Empty) return;

		chaDirection = dir;
		transform.rotation = Quaternion.Euler(0, System.Array.IndexOf(Headings, dir) * 90f, 0);
	}

	public void Reset()
	{
		IsActive = false;
		ChangeDir(DIR_UP);
		ResetItem();
		currentSpeed = data.speed;
		body.material.color = Color.white;
		anim.Stop();
	}

	public void Dance()
	{
		anim.Dance();
	}

	public void UpdateData()
	{
		data = GameConfig.GetCharacterData(characterId);
		UpdateOwned();
	}

	/// <summary>
	/// The random pick's data says it is owned; the others ask the saved data.
	/// </summary>
	public void UpdateOwned()
	{
		Owned = data.Owned || ElretroUserData.i.HasCharacter(characterId);
	}

	public void ResetOwned()
	{
		UpdateOwned();
		SetColorOwned();
	}

	/// <summary>
	/// A locked character shows dark.
	/// </summary>
	public void SetColorOwned()
	{
		body.material.color = Owned ? Color.white : Color.black;
	}

	public void SetCollider(bool flag)
	{
		GetComponent<BoxCollider>().enabled = flag;
	}

	/// <summary>
	/// Red makes the runner invincible and Blue faster, until ResetItem.
	/// </summary>
	public void UseItem(MushroomType type)
	{
		if (type == MushroomType.Red)
		{
			Invinsible = true;
		}
		else if (type == MushroomType.Blue)
		{
			boosted = true;
		}
	}

	public void ResetItem()
	{
		Invinsible = false;
		boosted = false;
	}

	public void ColorEffect()
	{
		body.material.color = Color.red;
	}

	public void Death()
	{
		IsDead = true;
		IsActive = false;
		anim.Death();
	}

	public void Drawn()
	{
		ElretroEngine.i.GameOverDrown();
	}

	/// <summary>
	/// A smash slows the runner by loss times 10, down to its minimum speed, and ends its idling.
	/// </summary>
	public void DestroyObstacle(float loss)
	{
		currentSpeed = Mathf.Max(data.minSpeed, currentSpeed - loss * 10f);
		ElretroEngine.i.IdleTime = 0;
	}

	public void TriggerDestroy()
	{
		anim.TriggerOnce(anim.ANIM_PICK);
	}
}
