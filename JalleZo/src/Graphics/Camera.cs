using Microsoft.DirectX;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Camera looking from its position towards the origin, Y up
    /// </summary>
    public class Camera
    {
        private Vector3 position;	///< Camera position
        private Matrix view;		///< View matrix, built by RebuildMatrix

        public Matrix View { get { return view; } }

        public void SetPosition(Vector3 position)
        {
            this.position = position;
        }

        public void RebuildMatrix()
        {
            view = Matrix.LookAtLH(position, new Vector3(0, 0, 0), new Vector3(0, 1, 0));
        }
    }
}
