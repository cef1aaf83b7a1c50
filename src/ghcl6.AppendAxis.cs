/*
 * Moves a selected set of entities from the active drawing into another open drawing, over the
 * matching building outline there, and reads axis-number data from the active drawing. appendAxis
 * tags the selection with a chosen building number and writes it to a temporary DWG. That DWG's
 * base point is the building-outline vertex nearest the origin. It then switches to the target
 * document, lets matchShape refine the insertion point and rotation, inserts and explodes the DWG
 * there, and retags each resulting entity. getAxes builds and caches GARSAREXAxis records per
 * document name in listGARSAREXAxis, which dropClosedDocAxes prunes to the documents still open.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;

using Exception = Autodesk.AutoCAD.Runtime.Exception;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;

using DatabaseServices = Autodesk.AutoCAD.DatabaseServices;
using Math = System.Math;

using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices.Core;
using DotNetARX;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace garsarex
{
	public partial class ghcl6
	{
		//把选中的轮廓线，插入到另外一个图。
		[CommandMethod("AppendAxis", CommandFlags.UsePickSet | CommandFlags.Session)]
		public void appendAxis()
		{
			#region 选择图纸
			OutSelectForm frm = new OutSelectForm();

			ApplicationServices.Document acCurDoc = Application.DocumentManager.MdiActiveDocument;

			ApplicationServices.DocumentCollection acDocMgr = Application.DocumentManager;

			// With a single open document there is no target to append into, so the command stops
			// before locking anything.
			if (acDocMgr.Count == 1)
			{
				Application.ShowAlertDialog("当前没有额外打开的文档。");
				return;
			}

			List<string> listdoc = new List<string>();

			// Documents are compared by Name, so the target list holds every open drawing except
			// the active one; the name chosen on the form is later matched against these same
			// names to switch documents.
			foreach (ApplicationServices.Document doc in acDocMgr)
			{
				if (doc.Name != acCurDoc.Name)
				{
					listdoc.Add(doc.Name);
				}
			}
			string docname = "";
			GHCLENT selectzh = null;
			string dwgname = "";
			string dwgpath = "";
			bool IsColorIndex200 = false;

			List<Point3d> listExistPoints = new List<Point3d>();

			double docbasex = 0.0;
			double docbasey = 0.0;
			double f = 0.001;

			List<GHCLENT> alllist = new List<GHCLENT>();
			#endregion


			// Everything that reads or writes the source drawing happens inside this lock; the
			// target drawing is locked separately further down, after the active document has
			// changed.
			using (ApplicationServices.DocumentLock l = acCurDoc.LockDocument())
			{
				Database db = acCurDoc.Database;
				//我当然知道编辑器是干什么用的。
				Editor ed = acCurDoc.Editor;

				// The command relies on a pick-first selection (UsePickSet) and prompts for
				// nothing, so an empty or cancelled implied selection ends it here.
				PromptSelectionResult sr = ed.SelectImplied();

				if (sr.Status != PromptStatus.OK || sr.Value.Count == 0)
				{
					Application.ShowAlertDialog("请先选择单体线实体。");
					return;
				}

				ObjectId[] ids = sr.Value.GetObjectIds();

				Transaction opentrans = db.TransactionManager.StartTransaction();

				List<double> listX = new List<double>();
				List<double> listY = new List<double>();

				// Curves, texts and other entities contribute both corners of their extents, while
				// a block reference contributes only its insertion point; X and Y average over all
				// these values, so one line from (0,0) to (10,4) gives (5,2).
				foreach (ObjectId id in ids)
				{
					Entity entity = id.GetObject(OpenMode.ForRead) as Entity;
					if (entity == null)
					{
						continue;
					}
					GHCLENT zh = new GHCLENT(id);
					zh.readEntity();

					if (zh.classType == typeof(Polyline) || zh.classType == typeof(DBText) || zh.classType == typeof(Line) || zh.classType == typeof(Circle))
					{
						listX.Add(entity.GeometricExtents.MinPoint.X);
						listX.Add(entity.GeometricExtents.MaxPoint.X);
						listY.Add(entity.GeometricExtents.MinPoint.Y);
						listY.Add(entity.GeometricExtents.MaxPoint.Y);
					}
					else if (zh.classType == typeof(BlockReference))
					{
						BlockReference br = (BlockReference)entity;
						listX.Add(br.Position.X);
						listY.Add(br.Position.Y);
					}
					else
					{
						listX.Add(entity.GeometricExtents.MinPoint.X);
						listX.Add(entity.GeometricExtents.MaxPoint.X);
						listY.Add(entity.GeometricExtents.MinPoint.Y);
						listY.Add(entity.GeometricExtents.MaxPoint.Y);
					}
				}

				double X = listX.Average();
				double Y = listY.Average();
				Point3d centerpoint = new Point3d(X, Y, 0);

				// Only closed polylines whose tag marks them as single-building outlines are kept;
				// readTag runs before that test and readEntity only after it passes.
				List<Polyline> plits = db.GetEntsInModelSpace<Polyline>();

				foreach (Polyline tempPL in plits)
				{

					if (tempPL == null || !tempPL.Closed)
						continue;

					GHCLENT zh = new GHCLENT(tempPL.ObjectId);
					zh.readTag();
					if (!zh.isBuildingSingle())
						continue;

					zh.readEntity();
					alllist.Add(zh);
				}
				opentrans.Commit();//锁定打开的实体不再操作

				#region 选择目标图，显示幢号列表

				frm.docnames = listdoc;
				frm.checkBoxIsColorIndex200.Visible = true;

				#region 选择的实体另存
				// Cancelling, or confirming without a target document or building number, returns
				// before the selection is retagged or exported.
				Application.ShowModalDialog(frm);
				if (!frm.ok)
				{
					ed.WriteMessageWithReturn("操作取消。");
					return;
				}

				docname = frm.selectName;
				if (docname.IsNullOrWhiteSpace())
				{
					ed.WriteMessageWithReturn("未选择目标文档。");
					return;
				}

				selectzh = frm.selectZH;
				if (selectzh.text.IsNullOrWhiteSpace())
				{
					ed.WriteMessageWithReturn("未选择目标幢号。");
					return;
				}

				IsColorIndex200 = frm.checkBoxIsColorIndex200.Checked;

				// The chosen building number must already have a closed single-building outline in
				// this drawing; the first match supplies the reference vertices.
				List<GHCLENT> listZH = alllist.FindAll(x => x.isBuildingSingle() && x.pClosed && x.zh == selectzh.text);
				if (listZH.Count == 0)
				{
					Application.ShowAlertDialog(selectzh.text + "未提取过闭合单体构面线，请先使用[插入单体构面线]功能。");
					return;
				}

				listExistPoints.AddRange(listZH[0].listPoints);

				Point3d point = new Point3d(0, 0, 0);

				if (listExistPoints.Count > 0)
				{
					Point3d ptZero = new Point3d(0, 0, 0);
					// Vertices are ordered by distance from the origin, and the nearest becomes
					// the base point of the exported drawing: of (3,4) at 5 and (1,1) at about
					// 1.41, (1,1) is chosen. The same vertex list is handed to matchShape in the
					// target.
					listExistPoints.Sort(delegate (Point3d x, Point3d y)
					{
						return x.DistanceTo(ptZero).CompareTo(y.DistanceTo(ptZero));
					});
					point = listExistPoints[0];
				}

				opentrans = db.TransactionManager.StartTransaction();
				try
				{
					// Each selected entity is retagged as single-building output with the chosen
					// building number before export, so these tags travel with the copies into the
					// target drawing.
					foreach (ObjectId id in ids)
					{
						Entity entity = id.GetObject(OpenMode.ForRead) as Entity;
						if (entity == null)
						{
							continue;
						}

						GHCLENT zh1 = new GHCLENT(id);
						zh1.setType(GHCLENT.type_building_single_out);
						zh1.zh = selectzh.text;
						zh1.readEntity();

						zh1.writeTag();

					}

					// Lines in the selection also get their axis numbers written by
					// writeLineAxisNumber before the copy is made.
					if (ids.Length != 0)
					{
						Transaction trans = db.TransactionManager.StartTransaction();
						foreach (ObjectId id in ids)
						{
							Line ln = id.GetObject(OpenMode.ForRead) as Line;
							if (ln != null)
							{
								writeLineAxisNumber(ln);
							}
						}
						trans.Commit();
					}


					ObjectIdCollection copyids = new ObjectIdCollection(ids);

					// Wblock copies the selection into a new database whose origin is the chosen
					// vertex. It is saved to the temp folder under a name derived from the
					// building number, and that name is reused as the block name in the target.
					dwgname = GHCLENT.newBlockName(selectzh.text, true);
					using (Database ndb = db.Wblock(copyids, point))
					{
						//
						// Save the new database as dwg file
						//
						dwgpath = Path.GetTempPath() + dwgname + ".dwg";
						ndb.SaveAs(dwgpath, DwgVersion.AC1800);
					}
				}
				catch (Autodesk.AutoCAD.Runtime.Exception ex)
				{
					// An AutoCAD error here is only printed; the transaction below is still
					// committed, so tags written before the failure remain.
					ed.WriteMessageWithReturn(ex.ToString());
				}


				opentrans.Commit();

				#endregion
			}
			#endregion
			#region 另存图到目标路径
			acCurDoc = null;
			// The chosen target is made the active document by name; if no open document has that
			// name the command ends here, after the source drawing was already retagged.
			foreach (ApplicationServices.Document doc in acDocMgr)
			{
				if (doc.Name == docname)
				{
					Application.DocumentManager.MdiActiveDocument = doc;
					acCurDoc = doc;
					break;
				}
			}

			if (acCurDoc == null)
			{
				return;
			}
			Editor ed1 = acCurDoc.Editor;

			// Default placement is the position and rotation of the building number picked on the
			// form.
			Point3d locatepoint = new Point3d(selectzh.position.X - docbasex, selectzh.position.Y - docbasey, 0);
			double rotation = selectzh.rotation;

			// GetBuildingLines is called after the target became active. If it returns no closed
			// single-building outline with the same number, nothing is inserted.
			List<GHCLENT> listzh2 = GetBuildingLines().FindAll(x => x.isBuildingSingle() && x.zh == selectzh.text && x.pClosed);
			if (listzh2.Count == 0)
			{
				Application.ShowAlertDialog("目标文档的[" + selectzh.text + "]没有从单体图中提取的闭合轴线或轮廓线。");
				return;
			}
			if (listExistPoints.Count > 0)
			{
				ShapeCollection basePC = new ShapeCollection(listExistPoints);
				MatchResult rs = new MatchResult();
				// When matchShape fits the source vertices onto the target outlines, its insertion
				// point and rotation replace the defaults; otherwise the block is still inserted
				// at the default and the user is told to move it by hand.
				if (matchShape(listExistPoints, listzh2, selectzh.text, ref rs, false))
				{
					locatepoint = rs.insertPt;
					rotation = rs.rotation;

					ed1.WriteMessageWithReturn("精确匹配成功。");
				}
				else
				{
					ed1.WriteMessageWithReturn("无法精确匹配，请手工移动。");
				}
			}
			#endregion




			#region 插入图块
			//draw
			using (ApplicationServices.DocumentLock l = acCurDoc.LockDocument())
			{
				Database db = acCurDoc.Database;
				//我当然知道编辑器是干什么用的。
				Editor ed = acCurDoc.Editor;
				Transaction trans = db.TransactionManager.StartTransaction();


				ObjectId mdufloorlineedlayerid = db.AddLayer(GHCLENT.layer_dw_noprint);




				try
				{
					using (Database newdwg = new Database(false, true))
					{
						// The temporary DWG is read into a side database and defined as a block
						// named dwgname in the target. It is inserted on the axis layer at the
						// computed point, scale and rotation, then exploded so its entities land
						// directly in model space.
						newdwg.ReadDwgFile(dwgpath, FileShare.Read, true, null);
						newdwg.CloseInput(true);

						db.Insert(dwgname, newdwg, false);
						db.AddLayer(GHCLENT.layer_dw_axis);
						ObjectId idBR = db.GetModelSpaceId().InsertBlockReference(GHCLENT.layer_dw_axis, dwgname, locatepoint, new Scale3d(f), rotation);
						if (idBR.IsValid)
						{
							BlockReference br = idBR.GetObject(OpenMode.ForWrite) as BlockReference;
							DBObjectCollection objs = new DBObjectCollection();
							// Explode yields in-memory entities that are not yet in the database;
							// each must be added to model space before it can be recoloured,
							// tagged or grouped.
							br.Explode(objs);
							List<ObjectId> listids = new List<ObjectId>();
							foreach (var obj in objs)
							{
								Entity entity = obj as Entity;
								if (entity == null)
								{
									continue;
								}
								ObjectId eid = db.AddToModelSpace(entity);
								if (eid.IsValid)
								{
									Entity ent2 = eid.GetObject(OpenMode.ForRead) as Entity;
									if (ent2 != null)
									{
										if (!ent2.IsWriteEnabled) ent2.UpgradeOpen();
										//特征线显示为紫色
										if (IsColorIndex200)
											ent2.ColorIndex = 200;
										ent2.DowngradeOpen();
									}

									listids.Add(eid);

									GHCLENT gz = new GHCLENT(eid);
									gz.readTag();
									// Entities arriving without a type tag are treated as
									// single-building output; those and origin-locate entities are
									// moved to the layer created above. Every entity gets the
									// building number and joins a group named after the block.
									if (gz.type.IsNullOrWhiteSpace())
									{
										gz.setType(GHCLENT.type_building_single_out);
									}
									if (gz.type == GHCLENT.type_originlocateline || gz.type == GHCLENT.type_building_single_out)
									{
										if (!ent2.IsWriteEnabled) ent2.UpgradeOpen();
										ent2.LayerId = mdufloorlineedlayerid;
										ent2.DowngradeOpen();
									}
									gz.zh = selectzh.text;
									gz.writeTag();

									addToGroup(db, dwgname, eid);
								}
							}

							// Once its contents are copied out, the block reference is erased and
							// the new entities become the pick-first selection; the temp file is
							// then deleted.
							br.Erase();
							ed.SetImpliedSelection(listids.ToArray());

							ed.WriteMessageWithReturn("成功从单体图提取" + listids.Count.ToString() + "个实体。");
						}

						File.Delete(dwgpath);
					}
				}
				catch (Autodesk.AutoCAD.Runtime.Exception ex)
				{
					ed.WriteMessageWithReturn(ex.ToString());
				}

				trans.Commit();
			}

			#endregion

			#region 触发
			acCurDoc = null;
			foreach (ApplicationServices.Document doc in acDocMgr)
			{
				if (doc.Name == docname)
				{
					Application.DocumentManager.MdiActiveDocument = doc;
					acCurDoc = doc;
					break;
				}
			}

			if (selectzh != null)
			{
				ZHTreeView.ZoomToZH(selectzh);
			}

			refreshZHGrid(false);
			#endregion

		}

		public List<Point3d> getAxisIntersections()
		{
			List<Point3d> points = new List<Point3d>();

			//
			// Get current drawing and Editor
			//            
			Document acCurDoc =
				Application.DocumentManager.MdiActiveDocument;

			using (acCurDoc.LockDocument())
			{
				Database db = acCurDoc.Database;
				Editor ed = acCurDoc.Editor;

				Transaction trans = db.TransactionManager.StartTransaction();

				List<Line> lines = db.GetEntsInModelSpace<Line>();

				// Only lines on layers whose name contains DOTE, compared in upper case, are
				// considered, and each unordered pair is tested once.
				lines = lines.FindAll(x => x.Layer.ToUpper().Contains("DOTE"));

				for (int j = 0; j < lines.Count; j++)
				{
					Line3d currentLn3d = new Line3d(lines[j].StartPoint, lines[j].EndPoint);

					double dis = lines[j].Length;

					for (int k = j + 1; k < lines.Count; k++)
					{
						Line3d tempLn3d = new Line3d(lines[k].StartPoint, lines[k].EndPoint);

						Point3d[] pts = currentLn3d.IntersectWith(tempLn3d);
						if (pts == null)
							continue;
						foreach (Point3d pt in pts)
						{
							// Line3d is unbounded, so an intersection is kept only if it is no
							// farther from either end of each segment than that segment's length,
							// which for a point on the line means inside the segment. For
							// (0,0)-(10,0), the point (12,0) is 12 from the start and is dropped.
							// A point where three lines cross is added once per pair, three times.
							if (pt.DistanceTo(lines[j].StartPoint) > dis || pt.DistanceTo(lines[j].EndPoint) > dis)
								continue;
							if (pt.DistanceTo(lines[k].StartPoint) > lines[k].Length || pt.DistanceTo(lines[k].EndPoint) > lines[k].Length)
								continue;
							points.Add(pt);
						}
					}
				}

				trans.Commit();
			}
			return points;
		}

		/// <summary>
		/// Keeps only cached axis records whose document name belongs to a document that is still
		/// open.
		/// </summary>
		public void dropClosedDocAxes()
		{
			HashSet<string> names = new HashSet<string>();
			foreach (ApplicationServices.Document doc in Application.DocumentManager)
			{
				names.Add(doc.Name);
			}
			listGARSAREXAxis = listGARSAREXAxis.FindAll(x => names.Contains(x.docName));
		}
		//获取轴线编号
		public List<GARSAREXAxis> getAxes(bool bForceRefresh = false)
		{
			// Results are cached per document name: a forced refresh drops this document's entries
			// first, and any cached entries are returned without rescanning. A scan that finds
			// nothing adds nothing, so the next call scans again.
			List<GARSAREXAxis> axchilds = new List<GARSAREXAxis>();

			//
			// Get current drawing and Editor
			//            
			Document acCurDoc =
				Application.DocumentManager.MdiActiveDocument;

			using (acCurDoc.LockDocument())
			{
				Database db = acCurDoc.Database;
				Editor ed = acCurDoc.Editor;

				//刷新缓存里的轴线编号数据
				if (bForceRefresh)
				{
					listGARSAREXAxis.RemoveAll(x => x.docName == acCurDoc.Name);
				}

				axchilds = listGARSAREXAxis.FindAll(x => x.docName == acCurDoc.Name);

				if (axchilds.Count > 0)
				{
					ed.WriteMessageWithReturn("使用缓存的" + axchilds.Count + "条轴线数据.");
					return axchilds;
				}



				//
				// Get Polyline entities in mode space
				//            
				Transaction trans = db.TransactionManager.StartTransaction();

				List<Entity> ents = db.GetEntsInModelSpace();
				List<DBText> texts = db.GetEntsInModelSpace<DBText>();
				List<Line> listlines = db.GetEntsInModelSpace<Line>();
				List<Polyline> listpolylines = db.GetEntsInModelSpace<Polyline>();

				// Markers come from layers whose name contains AXIS; axis geometry comes from
				// lines and polylines on layers containing DOTE, both compared in upper case.
				ents = ents.FindAll(x => x.Layer.ToUpper().Contains("AXIS"));
				listlines = listlines.FindAll(x => x.Layer.ToUpper().Contains("DOTE"));
				listpolylines = listpolylines.FindAll(x => x.Layer.ToUpper().Contains("DOTE"));

				for (int i = 0; i < ents.Count; i++)
				{
					Entity ent = ents[i];
					// A circle becomes a marker with the first text whose insertion point lies
					// strictly inside its radius; a circle with no such text is dropped. Block
					// references count only when named _AXISO in any letter case and when fillBR
					// sets inBR.
					if (ent.GetType() == typeof(Circle))
					{
						Circle ct = ent as Circle;
						//判断位置
						foreach (DBText tt in texts)
						{
							//在圆半径内直接退出
							if (tt.Position.DistanceTo(ct.Center) < ct.Radius)
							{
								GARSAREXAxis axc = new GARSAREXAxis(ct.ObjectId);
								axc.docName = acCurDoc.Name;
								axc.fillCircleText(ct, tt);
								axchilds.Add(axc);
								break;
							}
						}
						continue;
					}
					else if (ent.GetType() == typeof(BlockReference))
					{
						BlockReference br = ent as BlockReference;

						if (br.Name.ToUpper() == "_AXISO")
						{
							GARSAREXAxis axc = new GARSAREXAxis(ent.ObjectId);
							axc.docName = acCurDoc.Name;
							axc.fillBR(br, ed);
							if (axc.inBR)
							{
								axchilds.Add(axc);
							}
						}
					}
				}

				trans.Commit();

				//轴线编号增加实体
				int j = 0;
				Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter("正在甄选轴线信息", 0, 100);

				foreach (GARSAREXAxis axc in axchilds)
				{
					// Progress is j*100/count in integer arithmetic, so with 4 markers the meter
					// shows 0, 25, 50 and 75; DoEvents lets the status bar repaint during the
					// loop.
					Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter(j++ * 100 / axchilds.Count);
					System.Windows.Forms.Application.DoEvents();

					axc.fitAxis(listlines, listpolylines);
				}


				Autodesk.AutoCAD.Internal.Utils.RestoreApplicationStatusBar();
				// Only markers that fitAxis paired with an axis and that carry non-empty text are
				// returned and cached.
				axchilds = axchilds.FindAll(x => x.axis != null && !x.text.IsNullOrWhiteSpace());

				listGARSAREXAxis.AddRange(axchilds);
			}

			return axchilds;

		}

		/// <summary>
		/// Returns a new empty list on every call.
		/// </summary>
		public List<Polyline> closekzxs()
		{
			List<Polyline> polys = new List<Polyline>();



			return polys;
		}
	}
}
