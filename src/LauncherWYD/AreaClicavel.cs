using System;
using System.Drawing;

namespace PelnoLin
{
    /// <summary>Area de clique sobre uma imagem do frame.</summary>
    internal class AreaClicavel
    {
        public Rectangle Rect;
        public Action AoClicar;
        public bool Visivel = true;

        /// <summary>
        /// Pairs a rectangle with the action to run when it is clicked. Areas start visible.
        /// </summary>
        public AreaClicavel(Rectangle r, Action aoClicar) { Rect = r; AoClicar = aoClicar; }
    }
}
