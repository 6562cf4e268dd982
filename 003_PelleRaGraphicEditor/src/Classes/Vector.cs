namespace PelleRa.GraphicEditor.Classes
{
    /// <summary>
    /// Integer displacement of moved elements, in pixels.
    /// </summary>
    public class Vector
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Vector(int x, int y)
        {
            X = x;
            Y = y;
        }

        public void Zero()
        {
            X = Y = 0;
        }
    }
}
