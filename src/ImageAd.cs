/// <summary>
/// Carries one string, ImagenAnuncio, and can be built empty.
/// </summary>
public class ImageAd
{
    public string ImagenAnuncio;

    public ImageAd() { }
}
