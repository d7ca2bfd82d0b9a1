/*
 * Builds the list of special pieces for the scroll view. CreateList loads every ScriptableObject
 * under the resource path, skips the ones named Start and End, and wraps each of the rest with the
 * shared placing helper. It then sorts them by the orderInMenu of their RCElementBehaviour and
 * hands the list to the scroll view. CollectElement uses the stored level to pick an entry by its
 * unlockLevel.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Rollercoaster
{
    public class RCElementsDB : ScrollViewDB
    {
        public SpecialPiecePlacing specialPiecePlacing;
        public ScrollView elementsScrollView;
        public string resourcePathSpecialElements;
        /// <summary>
        /// Highest level reached. It is set by CreateList and compared with unlockLevel in
        /// CollectElement.
        /// </summary>
        private int levelPieceLimit = 1;

        public void CreateList(int levelReached)
        {
            levelPieceLimit = levelReached;
            Object[] specialElements = Resources.LoadAll(resourcePathSpecialElements, typeof(ScriptableObject));
            List<RCElementPOD> list = new List<RCElementPOD>();
            elementsDb.Clear();
            for (int i = 0; i < specialElements.Length; i++)
            {
                Object element = specialElements[i];
                if (element.name == "Start" || element.name == "End")
                    continue;
                RCElementPOD pod = new RCElementPOD();
                pod.specialPiecePlacing = specialPiecePlacing;
                pod.resource = element;
                list.Add(pod);
            }
            // Sorts in ascending orderInMenu. For values 3 and 5 the comparison gives -2, so the 3
            // comes first. Equal values may end up in either order.
            list.Sort(SortPieces);
            foreach (RCElementPOD pod in list)
            {
                elementsDb.Add(pod);
            }
            elementsScrollView.CreateList(this);
        }

        int SortPieces(RCElementPOD pod1, RCElementPOD pod2 )
        {
            // Assumes each loaded resource is a SerializableSpecialPiece whose prefab contains an
            // RCElementBehaviour in its children.
            SerializableSpecialPiece ssp1 = pod1.resource as SerializableSpecialPiece;
            RCElementBehaviour behaviour1 = ssp1.ObjectToInstantiate.GetComponentInChildren<RCElementBehaviour>();
            int orderMenu1 = behaviour1.orderInMenu;

            SerializableSpecialPiece ssp2 = pod2.resource as SerializableSpecialPiece;
            RCElementBehaviour behaviour2 = ssp2.ObjectToInstantiate.GetComponentInChildren<RCElementBehaviour>();
            int orderMenu2 = behaviour2.orderInMenu;
            return orderMenu1 - orderMenu2;
        }

        public override void CollectElement(ScrollView view)
        {
            // Each unlocked entry overwrites view.element, so it ends up as the last unlocked
            // entry in sorted order. If nothing is unlocked, it is left unchanged.
            foreach( var item in elementsDb)
            {
                RCElementPOD pod = item as RCElementPOD;
                SerializableSpecialPiece ssp = pod.resource as SerializableSpecialPiece;
                RCElementBehaviour behaviour = ssp.ObjectToInstantiate.GetComponentInChildren<RCElementBehaviour>();
                if (behaviour.unlockLevel <= levelPieceLimit)
                    view.element = item;
            }
        }

    }
}
