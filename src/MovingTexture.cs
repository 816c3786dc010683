/*
 * Scrolls the main texture of this object's renderer each frame, adding speed times frame time to
 * the texture offset on each enabled axis.
 */
using UnityEngine;

public class MovingTexture : MonoBehaviour {
    private Renderer _myRenderer;
    public bool yMove = true;
    public bool xMove = true;

    public float ySpeed = 0.1f;
    public float xSpeed = 0.1f;

    private Vector2 moveVector;

	// Use this for initialization
	void Start () {
        _myRenderer = GetComponent<Renderer>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Reading material gives a per-renderer instance, so only this object scrolls.
        Vector2 offsetVector = _myRenderer.material.GetTextureOffset("_MainTex");

        if (yMove)
            offsetVector.y += ySpeed * Time.deltaTime;
        if (xMove)
            offsetVector.x += xSpeed * Time.deltaTime;

        _myRenderer.material.SetTextureOffset("_MainTex", offsetVector);
    }
}
