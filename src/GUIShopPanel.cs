using UnityEngine;

/// <summary>
/// Shop panel with no behaviour of its own.
/// </summary>
public class GuiShopPanel : MonoBehaviour
{

	/**
	* Use this for initialization
	*/
	void Start()
	{
		
	}
	
	/**
	* Update is called once per frame
	*/
	void Update()
    {
		
	}
}
