/*
 * Address of a hex cell, made of a play area, two indices and the HexaScript object, with an empty
 * state, copying and a debug string.
 */
using Assets.Scripts.Util;
using Prefabs;
using Assets.Scripts.Conf;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    public class _NOUSE_AddressedHexa : Initiable
    {
        public PlayArea area;
        public int idxX;
        public int idxY;
        public HexaScript obj;

        public _NOUSE_AddressedHexa()
        {
            Init();
        }

        public void Init()
        {
            // The empty state is area NONE with int.MinValue indices; the parameterless
            // constructor starts from it.
            area = PlayArea.NONE;
            idxX = int.MinValue;
            idxY = int.MinValue;
            obj = null;
        }

        public _NOUSE_AddressedHexa(PlayArea area, int idxX, int idxY, HexaScript obj)
        {
            this.area = area;
            this.idxX = idxX;
            this.idxY = idxY;
            this.obj = obj;
        }

        /// <summary>
        /// Overwrites every field from other and shares the same obj reference; it returns this so
        /// calls can be chained.
        /// </summary>
        public _NOUSE_AddressedHexa copyFrom(_NOUSE_AddressedHexa other)
        {
            area = other.area;
            idxX = other.idxX;
            idxY = other.idxY;
            obj = other.obj;

            return this;
        }

        public override string ToString()
        {
            // The text part is appended only when obj is set.
            return "{area:" + area.ToString() + ", idxX:" + idxX.ToString() + ", idxY:" + idxY.ToString()
                + ((obj != null) ? ", text:'" + obj.Text + "'" : "")
                + "}";
        }
    }
}
