// Stands in for DotNetARX's LayerTools, TextStyleTools, DimStyleTools, BlockTools, GroupTools and DictTools: written from how src/ calls them.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace DotNetARX
{
    internal static class SymbolTools
    {
        //the table record named name; when missing, a new one, passed to fill once it is in the database
        internal static ObjectId AddRecord<T>(Database db, ObjectId tableId, string name, Action<T, Transaction> fill) where T : SymbolTableRecord, new()
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                SymbolTable table = (SymbolTable)trans.GetObject(tableId, OpenMode.ForRead);
                ObjectId id;
                if (table.Has(name))
                    id = table[name];
                else
                {
                    T record = new T();
                    record.Name = name;
                    table = (SymbolTable)trans.GetObject(tableId, OpenMode.ForWrite);
                    id = table.Add(record);
                    trans.AddNewlyCreatedDBObject(record, true);
                    fill?.Invoke(record, trans);
                }
                trans.Commit();
                return id;
            }
        }
    }

    public static class LayerTools
    {
        public static ObjectId AddLayer(this Database db, string layerName)
        {
            return SymbolTools.AddRecord<LayerTableRecord>(db, db.LayerTableId, layerName, null);
        }

        public static bool SetLayerColor(this Database db, string layerName, short colorIndex)
        {
            bool found;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead);
                found = lt.Has(layerName);
                if (found)
                {
                    LayerTableRecord ltr = (LayerTableRecord)trans.GetObject(lt[layerName], OpenMode.ForWrite);
                    ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, colorIndex);
                }
                trans.Commit();
            }
            return found;
        }

        public static List<LayerTableRecord> GetAllLayers(this Database db)
        {
            List<LayerTableRecord> layers = new List<LayerTableRecord>();
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead);
                foreach (ObjectId id in lt)
                    layers.Add((LayerTableRecord)trans.GetObject(id, OpenMode.ForRead));
                trans.Commit();
            }
            return layers;
        }
    }

    public static class TextStyleTools
    {
        public static ObjectId AddTextStyle(this Database db, string styleName, string fontFilename)
        {
            return SymbolTools.AddRecord<TextStyleTableRecord>(db, db.TextStyleTableId, styleName, (ts, trans) => ts.FileName = fontFilename);
        }
    }

    public static class DimStyleTools
    {
        public static ObjectId AddDimStyle(this Database db, string styleName)
        {
            return SymbolTools.AddRecord<DimStyleTableRecord>(db, db.DimStyleTableId, styleName, null);
        }
    }

    public static class BlockTools
    {
        //an existing block of that name is returned unchanged
        public static ObjectId AddBlockTableRecord(this Database db, string blockName, List<Entity> ents)
        {
            return SymbolTools.AddRecord<BlockTableRecord>(db, db.BlockTableId, blockName, (btr, trans) =>
            {
                foreach (Entity ent in ents)
                {
                    btr.AppendEntity(ent);
                    trans.AddNewlyCreatedDBObject(ent, true);
                }
            });
        }

        public static ObjectId InsertBlockReference(this ObjectId spaceId, string layer, string blockName, Point3d position, Scale3d scale, double rotateAngle)
        {
            return spaceId.InsertBlockReference(layer, blockName, position, scale, rotateAngle, null);
        }

        //the block's attribute definitions give attributes, valued from attNameValues (by tag); ObjectId.Null when the block does not exist
        public static ObjectId InsertBlockReference(this ObjectId spaceId, string layer, string blockName, Point3d position, Scale3d scale, double rotateAngle, Dictionary<string, string> attNameValues)
        {
            Database db = spaceId.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                ObjectId id = ObjectId.Null;
                if (bt.Has(blockName))
                {
                    BlockReference br = new BlockReference(position, bt[blockName]);
                    br.ScaleFactors = scale;
                    br.Rotation = rotateAngle;
                    id = ((BlockTableRecord)trans.GetObject(spaceId, OpenMode.ForWrite)).AppendEntity(br);
                    trans.AddNewlyCreatedDBObject(br, true);
                    br.Layer = layer;
                    if (attNameValues != null)
                    {
                        foreach (ObjectId defId in (BlockTableRecord)trans.GetObject(bt[blockName], OpenMode.ForRead))
                        {
                            if (!(trans.GetObject(defId, OpenMode.ForRead) is AttributeDefinition def) || def.Constant) continue;
                            AttributeReference att = new AttributeReference();
                            att.SetAttributeFromBlock(def, br.BlockTransform);
                            if (Find(attNameValues, def.Tag, out string value)) att.TextString = value;
                            br.AttributeCollection.AppendAttribute(att);
                            trans.AddNewlyCreatedDBObject(att, true);
                        }
                    }
                }
                trans.Commit();
                return id;
            }
        }

        public static void UpdateAttributesInBlock(this ObjectId blockRefId, Dictionary<string, string> attNameValues)
        {
            using (Transaction trans = blockRefId.Database.TransactionManager.StartTransaction())
            {
                if (trans.GetObject(blockRefId, OpenMode.ForRead) is BlockReference br)
                {
                    foreach (ObjectId attId in br.AttributeCollection)
                    {
                        AttributeReference att = (AttributeReference)trans.GetObject(attId, OpenMode.ForRead);
                        if (!Find(attNameValues, att.Tag, out string value)) continue;
                        att = (AttributeReference)trans.GetObject(attId, OpenMode.ForWrite);
                        att.TextString = value;
                    }
                }
                trans.Commit();
            }
        }

        //attribute tags ignore case
        static bool Find(Dictionary<string, string> values, string tag, out string value)
        {
            foreach (KeyValuePair<string, string> pair in values)
            {
                if (string.Equals(pair.Key, tag, StringComparison.OrdinalIgnoreCase))
                {
                    value = pair.Value;
                    return true;
                }
            }
            value = null;
            return false;
        }
    }

    public static class GroupTools
    {
        //ObjectId.Null when the group already exists
        public static ObjectId CreateGroup(this Database db, string groupName, ObjectIdList ids)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                DBDictionary groupDict = (DBDictionary)trans.GetObject(db.GroupDictionaryId, OpenMode.ForRead);
                ObjectId id = ObjectId.Null;
                if (!groupDict.Contains(groupName))
                {
                    Group group = new Group(groupName, true);
                    groupDict = (DBDictionary)trans.GetObject(db.GroupDictionaryId, OpenMode.ForWrite);
                    id = groupDict.SetAt(groupName, group);
                    trans.AddNewlyCreatedDBObject(group, true);
                    group.Append(ids);
                }
                trans.Commit();
                return id;
            }
        }

        public static void AppendEntityToGroup(this ObjectId groupId, ObjectIdList entityIds)
        {
            using (Transaction trans = groupId.Database.TransactionManager.StartTransaction())
            {
                ((Group)trans.GetObject(groupId, OpenMode.ForWrite)).Append(entityIds);
                trans.Commit();
            }
        }
    }

    public static class DictTools
    {
        //writes an Xrecord into the object's extension dictionary (created when missing); an existing entry of that key gets the new data
        public static ObjectId AddXrecord(this ObjectId id, string searchKey, TypedValueList values)
        {
            using (Transaction trans = id.Database.TransactionManager.StartTransaction())
            {
                DBObject obj = trans.GetObject(id, OpenMode.ForWrite);
                if (obj.ExtensionDictionary.IsNull) obj.CreateExtensionDictionary();
                DBDictionary dict = (DBDictionary)trans.GetObject(obj.ExtensionDictionary, OpenMode.ForWrite);
                ObjectId xrecId;
                if (dict.Contains(searchKey))
                {
                    xrecId = dict.GetAt(searchKey);
                    ((Xrecord)trans.GetObject(xrecId, OpenMode.ForWrite)).Data = values;
                }
                else
                {
                    Xrecord xrec = new Xrecord();
                    xrec.Data = values;
                    xrecId = dict.SetAt(searchKey, xrec);
                    trans.AddNewlyCreatedDBObject(xrec, true);
                }
                trans.Commit();
                return xrecId;
            }
        }
    }
}
