using UnityEngine;

/// <summary>
/// Makes the marble and the course it rolls on: a start platform under the marble, then platforms ahead whose
/// gaps grow with the marble's platform distance buff.
/// </summary>
public class Environment : Base
{
	private GameObject marble;
	private GameObject marbleTrial;
	private int platformCount = 10;
	private float platformSize = 4;
	private float platformGap = 2;

	public void loadMarbles()
	{
		marble = new GameObject("Marble");
		marble.AddComponent<Rigidbody>();
		marble.AddComponent<Renderer>().material = Resources.Load("Materials/skin_green") as Material;
		UserMarble userMarble = marble.AddComponent<UserMarble>();
		userMarble.MarbleShell = createMarbleChild("MarbleShell");
		userMarble.MarbleBubble = createMarbleChild("MarbleBubble");
		_user._user_marble = userMarble;

		createMarbleTrial(true);
	}

	public void createMarbleTrial(bool bStartPlatform)
	{
		marbleTrial = new GameObject("MarbleTrial");
		float platformDistance = platformSize + platformGap + ((UserMarble)_user._user_marble).getPlatformDistanceBuff() * 0.1f;

		if (bStartPlatform) createPlatform(0);
		for (int i = 1; i <= platformCount; i++)
		{
			createPlatform(i * platformDistance);
		}
	}

	public void destroyMarbleTrial()
	{
		Destroy(marbleTrial);
	}

	public void destroyCurrentEnvironment()
	{
		Destroy(marble);
		destroyMarbleTrial();
		_user._user_marble = null;
	}

	private GameObject createMarbleChild(string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = marble.transform;
		child.AddComponent<Renderer>();
		child.SetActive(false);
		return child;
	}

	// The platform's top is at y = 0.
	private void createPlatform(float z)
	{
		GameObject platform = new GameObject("Platform");
		platform.transform.parent = marbleTrial.transform;
		platform.transform.position = new Vector3(0, -0.5f, z);
		platform.transform.localScale = new Vector3(platformSize, 1, platformSize);
		platform.AddComponent<BoxCollider>();
	}
}
