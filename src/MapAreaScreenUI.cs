/*
 * Drives the mission-node map of a single map area. It reacts to hover, selection and move events
 * raised elsewhere, draws path lines to a hovered node, spends fuel on moves, and raises encounter
 * or exit events when the player lands on a mission. SetMapArea must run first, because the hover
 * and draw-completed handlers read the stored area. A move is a round trip: onSelectNode raises
 * PlayerNodeMoveEvent, and later onMoveComplete clears isMovementLocked and hands the reached node
 * to processMissionNode.
 */
using System.Linq;
using GameEvents;
using UnityEngine;

public class MapAreaScreenUI : MapManager
{
	MapArea area;
	public void SetMapArea(MapArea area)
	{
		this.area = area;
		if (area != null)
		{
			SetMap(area);
		}
	}


	protected override void onUpdateMap(UpdateMapEvent e)
	{
		base.onUpdateMap(e);
		// After the base refresh, a start mission that is not completed and belongs to the current
		// objective's start area opens its encounter at once.
		if (map.CurrentNode is Mission) {
			var currentMission = (Mission)map.CurrentNode;
			var currentMapArea = (MapArea)map;
			if (currentMission.MissionType == MissionType.Start && !currentMission.Completed && GameState.CurrentObjective.StartMapArea == currentMapArea) {
				Events.instance.Raise(new StartEncounterEvent {
					Mission = currentMission
				});
			}
		}
	}

	/// <summary>
	/// Runs once drawing finishes. An incomplete current mission with a null encounter outcome has
	/// not had its encounter yet, so one is raised.
	/// </summary>
	protected override void mapDrawCompleted()
	{
		// Selected an unfinished mission node.
		if (area.CurrentMission != null && !area.CurrentMission.Completed && area.CurrentMission.EncounterOutcome == null) {
			Events.instance.Raise(new StartEncounterEvent {
				Mission = area.CurrentMission
			});
		}
	}

	protected override void onHoverNode(HoverMapNodeEvent e) {
		if (e.Node != null && e.Node != map.CurrentNode) {
			Mission prevNode = null;
			// GetPathTo yields grid locations, and each is resolved to a mission. A width-2 line
			// joins each consecutive pair, so a path of three locations draws two segments.
			foreach (var p in area.GetPathTo((Mission)e.Node)) {
				var node = getNodeByGridLocation(p);
				if (prevNode != null) createLine(prevNode.Position, node.Position, hoverLineParent, GameColors.Orange, 2f);
				prevNode = node;
			}
			// Width-1 lines then fan out from the hovered node to each neighbour except the node
			// the player stands on.
			foreach (var node in e.Node.NodeConnections) {
				if (node != map.CurrentNode.NodeName) {
					// First throws when no node has that name, so every connection name must match
					// a node in map.Nodes.
					IScreenNode n = map.Nodes.Where(m => m.NodeName == node).First();
					createLine(e.Node.Position, n.Position, hoverLineParent, GameColors.Orange, 1f);
				}
			}
		} else {
			// A null node, or hovering the current node, clears the hover lines.
			clearLines(hoverLineParent);
		}
	}

	Mission getNodeByGridLocation(Vector2 location) {
		// Matches by approximate grid position rather than exact equality, so small float drift
		// still finds the mission. Returns null when nothing matches.
		return area.Missions.FirstOrDefault(m => Utils.Approximately(m.GridLocation, location));
	}

	protected override void onSelectNode(SelectMapNodeEvent e)
	{
		if (isMovementLocked) return;
		if (e.Node is Mission) {
			Mission m = (Mission)e.Node;
			// Selecting the mission the player already stands on replays its processing instead of
			// moving.
			if (GameState.CurrentMission == m) {
				processMissionNode(m);
			}
			else {
				// An empty tank blocks only missions that cost fuel; a zero-cost mission falls
				// through to the move check.
				if (GameState.instance.Fuel == 0 && m.FuelRequired > 0) {
					Events.instance.Raise(new ShowOutOfFuelEncounterEvent {
						
					});
				} else {
					// A move needs a direct connection from the current node and enough fuel. For
					// example, with Fuel 3 and FuelRequired 2 the move is raised, followed by a
					// resource change of -2. Any other case does nothing.
					if (map.CurrentNode.NodeConnections.Contains(e.Node.NodeName) && GameState.instance.Fuel >= m.FuelRequired) {
						Events.instance.Raise(new PlayerNodeMoveEvent {
							Node = e.Node
						});
						if(m.FuelRequired > 0) {
							Events.instance.Raise(new ResourceChangedEvent {
								Resource = Objective.Resource.Fuel,
								Value = -m.FuelRequired
							});
						}
					}
				}
			}
		} 
	}

	protected override void onMoveComplete(PlayerNodeMoveCompleteEvent e)
	{
		base.onMoveComplete(e);
		Debug.LogFormat("onMoveComplete mission? {1}", e.Node is Mission, ((Mission)e.Node).MissionType);
		if (e.Node is Mission) {
			isMovementLocked = false;
			processMissionNode((Mission)e.Node);
		}
	}

	void processMissionNode(Mission mission) {
		Events.instance.Raise(new SetCurrentMissionNodeEvent {
			Mission = mission
		});
		// Exit nodes ask for confirmation. Only on OK is the map cleared and then the area exited,
		// in that order.
		if (mission.MissionType == MissionType.Exit) {
			Events.instance.Raise(new OpenConfirmEvent {
				Message = I2.Loc.ScriptLocalization.code_map_next,
				OKButton = I2.Loc.ScriptLocalization.code_ok,
				Action = leave => {
					if (leave) {
						Events.instance.Raise(new ClearMapEvent {
							Map = map
						});
						Events.instance.Raise(new ExitMapAreaEvent {
							MapArea = (MapArea)map
						});
					}
				}
			});
		} else if (mission.MissionType != MissionType.Start) {
			Events.instance.Raise(new StartEncounterEvent {
				Mission = mission
			});
		}
	}
		
}
