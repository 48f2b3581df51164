namespace ConfigurationStudio.Model
{
   /// <summary>
   /// This object model is used as the view model for all sub-protocol object elements in the project tree.
   /// 
   /// NOTE: Methods / member variables should NOT be added to or removed from this object.  All 
   /// protocol-specific changes should be made in a derived class!!
   /// </summary>
   public class SubProtocolObjectModel : ProjectTreeItemModel
   {
      // Since this list must be kept in sync with the corresponding list in the G5 code, we're
      // going to duplicate it here from the G5 "Subprotocol Object Identification.xlsm" file.
      // Everything in the first section must be kept in sync between here and G5, but the 
      // second section is only needed in G5 for G5-specific checks.
      //
      // Any additions to these lists should be added in the subsequent plugin-specific 
      // ProtocolObjectModel subclass using another part of the uint range.
      public enum SubProtocolObjectIds : uint
      {
         // Common objects
         DiagnosticsObject = 0,
         IndexedDiagnosticObject = 1,
         ManualTrigger = 2,
         EnableTrigger = 3,
         RelinquishTrigger = 4,
         SubItem = 5,
         PdoSubItem = 6,
         Padding = 7,

         // G5-specific objects
         RelinquishEvent = 8,
      }

      public SubProtocolObjectModel(ProtocolObjectModel parentServiceObject) :
         this(parentServiceObject, null, null)
      {
      }
      public SubProtocolObjectModel(ProtocolObjectModel parentServiceObject, string name) :
         this(parentServiceObject, name, null)
      {
      }
      public SubProtocolObjectModel(ProtocolObjectModel parentServiceObject, uint id, string name) :
         this(parentServiceObject, id, name, null, true, true)
      {
      }
      /// <summary>
      /// Constructors without an id use NO_ID, which lies outside the enum values below.
      /// </summary>
      public SubProtocolObjectModel(ProtocolObjectModel parentServiceObject, string name, string imageUri) :
         this(parentServiceObject, NO_ID, name, imageUri, true, true)
      {
      }
      public SubProtocolObjectModel(ProtocolObjectModel parentServiceObject, uint id, string name, bool isConsumable) :
         this(parentServiceObject, id, name, null, isConsumable, true)
      {
      }
      public SubProtocolObjectModel(ProtocolObjectModel parentServiceObject, uint id, string name, bool isConsumable, bool isRemovable) :
         this(parentServiceObject, id, name, null, isConsumable, isRemovable)
      {
      }
      public SubProtocolObjectModel(ProtocolObjectModel parentServiceObject, string name, string imageUri, bool isConsumable) :
         this(parentServiceObject, NO_ID, name, imageUri, isConsumable, true)
      {
      }
      public SubProtocolObjectModel(ProtocolObjectModel parentServiceObject, string name, string imageUri, bool isConsumable, bool isRemovable) :
         this(parentServiceObject, NO_ID, name, imageUri, isConsumable, isRemovable)
      {
      }
      /// <summary>
      /// This chains to the full constructor, which sets the type and scope; the walk below repeats
      /// it and yields the same level.
      /// </summary>
      public SubProtocolObjectModel(ProtocolObjectModel parentServiceObject, uint id, string name, string imageUri,
         bool isConsumable, bool isRemovable) :
         this(parentServiceObject, id, name, imageUri, null, null, isConsumable, isRemovable)
      {
         uint level = 0;
         ProjectTreeItemModel currentRoot = this;
         CompatibilityType = CompatiblityTypes.SUBPROTOCOL_OBJECT;

         while (!(currentRoot is ProtocolModel) && currentRoot.Parent != null)
         {
            currentRoot = currentRoot.Parent;
            ++level;
         }

         HierarchyMatchScope = level;
      }

      /// <summary>
      /// All other constructors end here; the final base argument is always true for sub-protocol
      /// objects.
      /// </summary>
      public SubProtocolObjectModel(ProtocolObjectModel parentServiceObject, uint id, string name, string imageUri,
         string groupName, string groupImageUri, bool isConsumable, bool isRemovable) :
      base(parentServiceObject, id, true, name, imageUri, groupName, groupImageUri, true, isConsumable, isRemovable, true)
      {
         // Counts parent links from this item up to the nearest ProtocolModel; a sub-object under
         // a protocol object under a protocol gives 2.
         uint level = 0;
         ProjectTreeItemModel currentRoot = this;
         CompatibilityType = CompatiblityTypes.SUBPROTOCOL_OBJECT;

         // Without a ProtocolModel ancestor the walk stops at the root and counts every level; a
         // null parent leaves the scope at 0.
         while (!(currentRoot is ProtocolModel) && currentRoot.Parent != null)
         {
            currentRoot = currentRoot.Parent;
            ++level;
         }

         HierarchyMatchScope = level;
      }

      /// <summary>
      /// The scope is not recomputed here; it comes from the base copy.
      /// </summary>
      public SubProtocolObjectModel(SubProtocolObjectModel subObject) :
         base(subObject)
      {
      }
   }
}
