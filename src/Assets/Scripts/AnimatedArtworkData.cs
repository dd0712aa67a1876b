/// <summary>
/// Serializable data holding a texture address and frame-animation playback settings.
/// </summary>
[System.Serializable]
public class AnimatedArtworkData
{
    public string textureAddress;
    public float framesPerSecond;
    public int columns = 1;
    public int frames;
    public bool boomerang;
}
