/*
 * Switches a scene between day and night by setting textures on a set of materials and on the
 * renderers of other objects, and shows the stars object only at night. Start applies the state
 * once, and Update reapplies it on any frame where the serialized _isDay flag differs from the
 * last applied state. Toggling the flag in the Inspector therefore takes effect on the next frame.
 */
using UnityEngine;

public class DayNightController : MonoBehaviour
{
    [SerializeField]
    private bool _isDay;
    [SerializeField]
    private Material[] _materials;
    [SerializeField]
    private Texture[] _dayTextures;
    [SerializeField]
    private Texture[] _nightTextures;
    [SerializeField]
    private GameObject[] _othersObjects;
    [SerializeField]
    private Texture[] _othersDayTextures;
    [SerializeField]
    private Texture[] _othersNightTextures;
    [SerializeField]
    private GameObject _stars;
    /// <summary>
    /// Starts as true, so Start always applies the day set first; if _isDay is false, the first
    /// Update switches to night.
    /// </summary>
    private bool _currentIsDay = true;


	// Use this for initialization
	void Start () {
        changeDayNight();
	}
	
	// Update is called once per frame
	void Update () {
	    if (_currentIsDay != _isDay)
        {
            _currentIsDay = _isDay;
            changeDayNight();
        }
	}
    
    private void changeDayNight()
    {

        // Textures pair with materials by index, so the day and night arrays need at least as many
        // entries as _materials.
        for (int i = 0; i < _materials.Length; i++)
        {
            if (_currentIsDay)
            {
                _materials[i].mainTexture = _dayTextures[i];

            }
            else
            {
                _materials[i].mainTexture = _nightTextures[i];
            }
        }

        if (_othersObjects.Length > 0)
        {
            for (int i = 0; i < _othersObjects.Length; i++)
            {
                if (_currentIsDay)
                {

                    // Reading .material gives this renderer its own material instance, so the
                    // change reaches only this object, unlike the shared _materials.
                    _othersObjects[i].GetComponent<MeshRenderer>().material.mainTexture = _othersDayTextures[i];
                }
                else
                {
                    _othersObjects[i].GetComponent<MeshRenderer>().material.mainTexture = _othersNightTextures[i];
                }
            }
            
        }

        // Unity's object truth test skips the toggle when no stars object is assigned or it has
        // been destroyed.
        if (_stars)
        {
            if (_currentIsDay)
                _stars.SetActive(false);
            else
            {
                _stars.SetActive(true);
            }
        }

    }
}
