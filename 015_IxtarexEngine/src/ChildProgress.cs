using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Clase que facilita un IProgress&lt;float&gt; independiente del que vemos el resultado desplazado y escalado en un progress padre.
    /// </summary>
    public class ChildProgress : ActionProgress<float>
    {
        /// <summary>
        /// Construye un ChildProgress con el IProgress&lt;float&gt; padre y el valor de offset y scale.
        /// </summary>
        /// <param name="parent">Progreso padre.</param>
        /// <param name="offset">Desplazamiento del progreso hijo en el progreso padre.</param>
        /// <param name="scale">Escala del progreso hijo en el progreso padre.</param>
        public ChildProgress(IProgress<float> parent, float offset, float scale) 
            : base(X=>parent.Report(offset + scale * X)) 
        {
        }

        /// <summary>
        /// Devuelve un IProgress&lt;float&gt; a partir de otro IProgress&lt;float&gt; o null. y el factor de offset y scale.
        /// </summary>
        /// <param name="offset">Desplazamiento del progreso hijo en el progreso padre.</param>
        /// <param name="scale">Escala del progreso hijo en el progreso padre.</param>
        /// <param name="parent">Progreso padre o null. Si es null devolverá null.</param>
        /// <returns>IProgress o null.</returns>
        public static IProgress<float> FromParent(IProgress<float> parent, float offset, float scale)
        {
            // A null parent gives null, so callers can chain progress through optional parents and
            // check for null once.
            if(parent == null)
                return null;
            return new ChildProgress(parent, offset, scale); 
        }
    }
}
