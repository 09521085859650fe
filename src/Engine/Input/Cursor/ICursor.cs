/*
 * Controls a cursor's alpha, its colour per metagame, and its layer mask or the default one.
 */
using Galtenor.Engine.Metagames;

namespace Galtenor.Engine.Input.Cursor
{
    public interface ICursor
    {
        void SetAlpha(float alpha);
        void SetColor(MetagameKind metagame);
        void SetLayerMask(int layerMask);
        void SetDefaultLayerMask();
    }
}
