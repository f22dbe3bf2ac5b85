/*
 * Converts a Level object to and from an XML document whose root element holds one child section
 * per part of the level: start and exit data, collected items, player physics, the tile grid,
 * gems, enemies, background layers, sounds, rotation nodes and two kinds of particle settings.
 * Saving builds each section with a Generate…Node method and appends it under the root in a fixed
 * order, then writes the document to a file or returns it as a string. Loading walks the root's
 * children in document order and dispatches each one by element name to a Generate method that
 * writes fields directly onto the Level held since construction. Values are stored as element text
 * made by ToString or Convert.ToString and read back with the matching Convert or Parse call, and
 * enum names are mapped back through string switches. Enemies look up their start tile in the
 * grid, so loading needs the Tiles section before Enemies, which the save order provides.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;

namespace SyobonAction4
{
    //Handles reading and writing level files
    public class LevelReaderWriter
    {
        /// <summary>
        /// The one level that is both written and filled. Load changes this object in place rather
        /// than returning a new one, so Player, CollectedItems, gems and enemies must already
        /// exist, because loading sets members on them or adds to them.
        /// </summary>
        private Level toHandle;

        /// <summary>
        /// Stores the reference as given. A null level is accepted here; CheckLevel reports that
        /// case, and every save or load path dereferences the level without checking it.
        /// </summary>
        public LevelReaderWriter(Level toHandle)
        {
            this.toHandle = toHandle; 
        }

        /// <summary>
        /// Returns true only when a level is attached. Save and Load access toHandle members
        /// directly, so with a null level they throw on the first access; callers can use this as a
        /// guard before either.
        /// </summary>
        public bool CheckLevel()
        {
            if (toHandle != null) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Builds the full document and writes it to the path with XmlDocument.Save, which replaces
        /// an existing file. Load meets the sections in the order they are appended here, and that
        /// order matters: Tiles must come before Enemies for enemy start tiles to resolve.
        /// </summary>
        public void Save(string file)
        {
            XmlDocument data = new XmlDocument();

            // GenerateRootNode also appends the XML declaration to the document. The root element
            // itself is attached only at the end, after every section is filled, so the
            // declaration stays the document's first child.
            XmlNode node = GenerateRootNode(data);
            node.AppendChild(GenerateLevelNode(data));
            node.AppendChild(GenerateCollectedItemsNode(data));
            node.AppendChild(GeneratePlayerNode(data));
            node.AppendChild(GenerateTilesNode(data));
            node.AppendChild(GenerateGemsNode(data));
            node.AppendChild(GenerateEnemiesNode(data));
            node.AppendChild(GenerateLayersNode(data));
            node.AppendChild(GenerateSoundsNode(data));
            node.AppendChild(GenerateRotationNodesNode(data));
            node.AppendChild(GenerateParticleSettingsNode(data));
            node.AppendChild(GenerateAdvancedParticleSettingsNode(data));
            // Appending the root after the declaration makes it ChildNodes[1] of the document,
            // which is the index both Load overloads read the root from.
            data.AppendChild(node);

            data.Save(file);
        }

        /// <summary>
        /// Builds the same tree as Save(string) but returns the markup from OuterXml instead of
        /// writing a file. The returned text includes the declaration, so it has the layout that
        /// Load expects. Any section added to one overload has to be added to the other as well.
        /// </summary>
        public string Save()
        {
            XmlDocument data = new XmlDocument();

            XmlNode node = GenerateRootNode(data);
            node.AppendChild(GenerateLevelNode(data));
            node.AppendChild(GenerateCollectedItemsNode(data));
            node.AppendChild(GeneratePlayerNode(data));
            node.AppendChild(GenerateTilesNode(data));
            node.AppendChild(GenerateGemsNode(data));
            node.AppendChild(GenerateEnemiesNode(data));
            node.AppendChild(GenerateLayersNode(data));
            node.AppendChild(GenerateSoundsNode(data));
            node.AppendChild(GenerateRotationNodesNode(data));
            node.AppendChild(GenerateParticleSettingsNode(data));
            node.AppendChild(GenerateAdvancedParticleSettingsNode(data));
            data.AppendChild(node);

            return data.OuterXml;
        }

        /// <summary>
        /// Appends a version 1.0, utf-8 declaration to the document as a side effect, then returns
        /// a new SyobonAction4Level element that is still detached, for the caller to fill and
        /// attach. Each save builds a fresh XmlDocument, so each document receives exactly one
        /// declaration, placed before the root.
        /// </summary>
        private XmlNode GenerateRootNode(XmlDocument data)
        {
            XmlNode declarationNode = data.CreateXmlDeclaration("1.0", "utf-8", "");
            data.AppendChild(declarationNode);

            XmlNode levelNode = data.CreateElement("SyobonAction4Level");

            return levelNode;
        }

        private XmlNode GenerateGeneralNode(XmlDocument data)
        {
            XmlElement node = data.CreateElement("General");

            XmlElement timeRemainingNode = data.CreateElement("TimeRemaining");
            timeRemainingNode.InnerText = toHandle.TimeRemaining.ToString ();
            node.AppendChild(timeRemainingNode);

            XmlElement usingTimeReamainingNode = data.CreateElement("UsingTimeReamaining");
            usingTimeReamainingNode.InnerText = toHandle.UsingTimeRemaining.ToString ();
            node.AppendChild(usingTimeReamainingNode);

            return node;
        }

        private XmlNode GeneratePlayerNode(XmlDocument data)
        {
            XmlNode node = data.CreateElement("Player");

            XmlElement posXNode = data.CreateElement("PositionX");
            XmlElement posYNode = data.CreateElement("PositionY");

            XmlElement moveAccNode = data.CreateElement("MoveAcceleration");
            XmlElement maxMoveSpeedNode = data.CreateElement("MaxMoveSpeed");
            XmlElement groundDragFactorNode = data.CreateElement("GroundDragFactor");
            XmlElement airDragFactorNode = data.CreateElement("AirDragFactor");
            XmlElement maxJumpTimeNode = data.CreateElement("MaxJumpTime");
            XmlElement jumpLaunchVelocityNode = data.CreateElement("JumpLaunchVelocity");
            XmlElement gravityAccelerationNode = data.CreateElement("GravityAcceleration");
            XmlElement maxFallSpeedNode = data.CreateElement("MaxFallSpeed");
            XmlElement jumpControlPowerNode = data.CreateElement("JumpControlPower");

            // Position is written here, but GeneratePlayer's PositionX and PositionY cases do
            // nothing, so loading leaves the player's position as it was before the load.
            posXNode.InnerText = Convert.ToString (toHandle.Player.Position.X);
            posYNode.InnerText = Convert.ToString (toHandle.Player.Position.Y);

            moveAccNode.InnerText = Convert.ToString (toHandle.Player.MoveAcceleration);
            maxMoveSpeedNode.InnerText = Convert.ToString (toHandle.Player.MaxMoveSpeed);
            groundDragFactorNode.InnerText = Convert.ToString (toHandle.Player.GroundDragFactor);
            airDragFactorNode.InnerText = Convert.ToString (toHandle.Player.AirDragFactor);
            maxJumpTimeNode.InnerText = Convert.ToString (toHandle.Player.MaxJumpTime);
            jumpLaunchVelocityNode.InnerText = Convert.ToString (toHandle.Player.JumpLaunchVelocity);
            gravityAccelerationNode.InnerText = Convert.ToString (toHandle.Player.GravityAcceleration);
            maxFallSpeedNode.InnerText = Convert.ToString (toHandle.Player.MaxFallSpeed);
            jumpControlPowerNode.InnerText = Convert.ToString (toHandle.Player.JumpControlPower);

            node.AppendChild(posXNode);
            node.AppendChild(posYNode);

            node.AppendChild(moveAccNode);
            node.AppendChild(maxMoveSpeedNode);
            node.AppendChild(groundDragFactorNode);
            node.AppendChild(airDragFactorNode);
            node.AppendChild(maxJumpTimeNode);
            node.AppendChild(jumpLaunchVelocityNode);
            node.AppendChild(gravityAccelerationNode);
            node.AppendChild(maxFallSpeedNode);
            node.AppendChild(jumpControlPowerNode);

            return node;
        }

        /// <summary>
        /// Writes the start and exit coordinates plus the time limit. TimeRemaining uses
        /// TimeSpan.ToString, whose constant format (for example 00:02:30) TimeSpan.Parse in
        /// GenerateLevel reads back. UsingTimeRemaining is written as True or False for
        /// Boolean.Parse.
        /// </summary>
        private XmlNode GenerateLevelNode(XmlDocument data)
        {
            XmlNode node = data.CreateElement("Level");

            XmlElement startXNode = data.CreateElement("StartX");
            startXNode.InnerText = Convert.ToString (toHandle.StartX);
            node.AppendChild(startXNode);

            XmlElement startYNode = data.CreateElement("StartY");
            startYNode.InnerText = Convert.ToString (toHandle.StartY);
            node.AppendChild(startYNode);

            XmlElement exitXNode = data.CreateElement("ExitX");
            exitXNode.InnerText = Convert.ToString (toHandle.ExitX);
            node.AppendChild(exitXNode);

            XmlElement exitYNode = data.CreateElement("ExitY");
            exitYNode.InnerText = Convert.ToString (toHandle.ExitY);
            node.AppendChild(exitYNode);

            XmlElement timeRemainingNode = data.CreateElement("TimeRemaining");
            timeRemainingNode.InnerText = toHandle.TimeRemaining.ToString ();
            node.AppendChild(timeRemainingNode);

            XmlElement usingTimeRemainingNode = data.CreateElement("UsingTimeRemaining");
            usingTimeRemainingNode.InnerText = toHandle.UsingTimeRemaining.ToString ();
            node.AppendChild(usingTimeRemainingNode);

            return node;
        }

        /// <summary>
        /// Writes one CollectedItem element per string, in list order, keeping duplicates. An empty
        /// list gives an empty CollectedItems element, which adds nothing on load.
        /// </summary>
        private XmlNode GenerateCollectedItemsNode(XmlDocument data)
        {
            XmlNode node = data.CreateElement("CollectedItems");

            foreach (string item in toHandle.CollectedItems) {
                XmlElement i = data.CreateElement("CollectedItem");
                i.InnerText = item;
                node.AppendChild(i);
            }

            return node;
        }

        /// <summary>
        /// Writes the grid size first, as X and Y, then one Tile element per cell, with the first
        /// index in the outer loop. For a 3 by 2 grid the cells go (0,0), (0,1), (1,0), (1,1),
        /// (2,0), (2,1). Every cell gets an element, null ones included, so the file holds exactly
        /// X times Y Tile elements.
        /// </summary>
        private XmlNode GenerateTilesNode(XmlDocument data)
        {
            XmlNode node = data.CreateElement("Tiles");

            XmlElement xNode = data.CreateElement("X");
            // GetLength(0) is the first array dimension; GenerateTiles reads it back as sizeX and
            // uses it as the first dimension of the new array.
            xNode.InnerText = Convert.ToString(toHandle.tiles.GetLength(0));
            XmlElement yNode = data.CreateElement("Y");
            yNode.InnerText = Convert.ToString(toHandle.tiles.GetLength(1));

            node.AppendChild(xNode);
            node.AppendChild(yNode);

            for (int i = 0; i < toHandle.tiles.GetLength(0); i++)
            {
                for (int j = 0; j < toHandle.tiles.GetLength(1); j++)
                {
                    Tile toWrite = toHandle.tiles[i, j];
                    node.AppendChild(GenerateTileNode(data, toWrite, i, j));
                }
            }

            return node;
        }

        /// <summary>
        /// Builds the element for one cell. A null tile gives a Tile element with only PosX and
        /// PosY. A non-null tile also gets Events, TextureName, Collision and its own X and Y, and
        /// an Elevator additionally gets Active, StartPos, EndPos and its two directions. PosX and
        /// PosY are the array indices, separate from the tile's X and Y properties.
        /// </summary>
        private XmlNode GenerateTileNode(XmlDocument data, Tile toAdd, int posX, int posY)
        {
            XmlNode node = data.CreateElement("Tile");

            if (toAdd != null)
            {
                XmlElement textureNode = data.CreateElement("TextureName");
                textureNode.InnerText = toAdd.TextureName;

                XmlElement collisionNode = data.CreateElement("Collision");
                // Convert.ToString on the TileCollision enum writes the member name, such as
                // Impassable, which is the text that GenerateTile's Collision switch matches.
                collisionNode.InnerText = Convert.ToString(toAdd.Collision);

                XmlElement xNode = data.CreateElement("X");
                xNode.InnerText = Convert.ToString(toAdd.X);

                XmlElement yNode = data.CreateElement("Y");
                yNode.InnerText = Convert.ToString(toAdd.Y);

                XmlNode eventsNode = data.CreateElement("Events");
                // The Events element is always added for a non-null tile, empty when the tile has
                // no events. The tile's Event list must therefore be non-null, or the foreach
                // throws.
                foreach (Event ev in toAdd.Event) {
                    eventsNode.AppendChild(GenerateEventNode(data, ev));
                }
                node.AppendChild(eventsNode);

                node.AppendChild(textureNode);
                node.AppendChild(collisionNode);
                node.AppendChild(xNode);
                node.AppendChild(yNode);

                // Active is written only for elevators, and GenerateTile treats the presence of an
                // Active child as the signal to build an Elevator. Any new elevator-only field
                // belongs inside this block so that the cast on load stays valid.
                if(toAdd is Elevator){

                    XmlElement activeNode = data.CreateElement("Active");
                    activeNode.InnerText = Convert.ToString (((Elevator)toAdd).Active);

                    XmlElement startPosNode = data.CreateElement ("StartPos");
                    // StartPos and EndPos each wrap a TilePosition element that holds X and Y, so
                    // the coordinates sit two levels below the tile. GenerateTilePosition walks
                    // that extra level when reading them back.
                    startPosNode.AppendChild(GenerateTilePositionNode(data, ((Elevator)toAdd).StartPos));

                    XmlElement endPosNode = data.CreateElement ("EndPos");
                    endPosNode.AppendChild(GenerateTilePositionNode(data, ((Elevator)toAdd).EndPos));

                    XmlElement directionHNode = data.CreateElement ("DirectionH");
                    // The directions are written by enum member name; GenerateElevatorDirectionH
                    // and GenerateElevatorDirectionV map these names back and load anything
                    // unrecognised as None.
                    directionHNode.InnerText = ((Elevator)toAdd).DirectionH.ToString ();

                    XmlElement directionVNode = data.CreateElement ("DirectionV");
                    directionVNode.InnerText = ((Elevator)toAdd).DirectionV.ToString ();

                    node.AppendChild (activeNode);
                    node.AppendChild (startPosNode);
                    node.AppendChild (endPosNode);
                    node.AppendChild (directionHNode);
                    node.AppendChild (directionVNode);
                }
            }

            // PosX and PosY are written for every cell, null or not, so GenerateTile always has a
            // grid slot for the tile it loads.
            XmlElement xPositionNode = data.CreateElement("PosX");
            xPositionNode.InnerText = Convert.ToString(posX);

            XmlElement yPositionNode = data.CreateElement("PosY");
            yPositionNode.InnerText = Convert.ToString(posY);

            node.AppendChild(xPositionNode);
            node.AppendChild(yPositionNode);

            return node;
        }

        /// <summary>
        /// Writes a tile coordinate pair as a TilePosition element with X and Y children, the shape
        /// GenerateTilePosition reads one level below StartPos or EndPos.
        /// </summary>
        private XmlNode GenerateTilePositionNode(XmlDocument data, TilePosition toAdd)
        {
            XmlNode node = data.CreateElement("TilePosition");

            XmlElement xNode = data.CreateElement("X");
            xNode.InnerText = Convert.ToString(toAdd.X);

            XmlElement yNode = data.CreateElement("Y");
            yNode.InnerText = Convert.ToString(toAdd.Y);

            node.AppendChild(xNode);
            node.AppendChild(yNode);

            return node;
        }

        /// <summary>
        /// Writes one Gem element per entry in the level's gem list, in list order; an empty list
        /// gives an empty Gems element.
        /// </summary>
        private XmlNode GenerateGemsNode(XmlDocument data)
        {
            XmlNode node = data.CreateElement("Gems");

            foreach (Gem gem in toHandle.gems)
            {
                node.AppendChild(GenerateGemNode(data, gem));
            }

            return node;
        }

        /// <summary>
        /// Writes the gem's tile coordinates, texture, sound, behaviour flags, name and events. The
        /// sound element is named collectedSoundName with a lowercase c. Element names are
        /// case-sensitive, so GenerateGem's case has to keep exactly this spelling.
        /// </summary>
        private XmlNode GenerateGemNode(XmlDocument data, Gem toAdd)
        {
            XmlNode node = data.CreateElement("Gem");

            XmlElement xNode = data.CreateElement("TileX");
            xNode.InnerText = Convert.ToString(toAdd.tileX);
            node.AppendChild(xNode);

            XmlElement yNode = data.CreateElement("TileY");
            yNode.InnerText = Convert.ToString(toAdd.tileY);
            node.AppendChild(yNode);

            XmlElement textureNode = data.CreateElement("TextureName");
            textureNode.InnerText = toAdd.TextureName;
            node.AppendChild(textureNode);

            XmlElement soundNode = data.CreateElement("collectedSoundName");
            soundNode.InnerText = toAdd.CollectedSoundName;
            node.AppendChild(soundNode);

            XmlElement bounceNode = data.CreateElement("Bounce");
            bounceNode.InnerText = Convert.ToString(toAdd.Bounce);
            node.AppendChild(bounceNode);

            XmlElement noBounceNode = data.CreateElement("NoBounce");
            noBounceNode.InnerText = Convert.ToString(toAdd.NoBounce);
            node.AppendChild (noBounceNode);

            XmlElement deadlyNode = data.CreateElement("Deadly");
            deadlyNode.InnerText = Convert.ToString(toAdd.Deadly);
            node.AppendChild(deadlyNode);

            XmlElement visibleNode = data.CreateElement("Visible");
            visibleNode.InnerText = Convert.ToString(toAdd.Visible);
            node.AppendChild(visibleNode);

            XmlElement collectableNode = data.CreateElement("Collectable");
            collectableNode.InnerText = Convert.ToString(toAdd.Collectable);
            node.AppendChild(collectableNode);

            XmlElement nameNode = data.CreateElement("Name");
            nameNode.InnerText = Convert.ToString(toAdd.Name);
            node.AppendChild(nameNode);

            // As with tiles, the gem's Event list is iterated without a null check and always
            // produces an Events element, empty when there are no events.
            XmlNode eventsNode = data.CreateElement("Events");
            foreach (Event ev in toAdd.Event) {
                eventsNode.AppendChild(GenerateEventNode(data, ev));
            }
            node.AppendChild(eventsNode);


            return node;
        }

        /// <summary>
        /// Writes one Enemy element per entry in the level's enemy list, in list order.
        /// </summary>
        private XmlNode GenerateEnemiesNode(XmlDocument data)
        {
            XmlNode node = data.CreateElement("Enemies");

            foreach (Enemy enemy in toHandle.enemies)
            {
                node.AppendChild(GenerateEnemyNode(data, enemy));
            }

            return node;
        }

        /// <summary>
        /// Writes one enemy's tile position, textures, movement settings, flags, name and events.
        /// FaceDirection is written by enum member name, and GenerateEnemy recognises only Left and
        /// Right when reading it back.
        /// </summary>
        private XmlNode GenerateEnemyNode(XmlDocument data, Enemy toAdd)
        {
            XmlNode node = data.CreateElement("Enemy");

            XmlElement xNode = data.CreateElement("TileX");
            xNode.InnerText = Convert.ToString(toAdd.tileX);
            node.AppendChild(xNode);

            XmlElement yNode = data.CreateElement("TileY");
            yNode.InnerText = Convert.ToString(toAdd.tileY);
            node.AppendChild(yNode);

            XmlElement textureNode = data.CreateElement("TextureName");
            textureNode.InnerText = toAdd.TextureName;
            node.AppendChild(textureNode);

            XmlElement spriteNode = data.CreateElement("SpriteSet");
            spriteNode.InnerText = toAdd.SpriteSet;
            node.AppendChild(spriteNode);

            XmlElement faceNode = data.CreateElement("FaceDirection");
            // Convert.ToString on the FaceDirection enum produces its member name, which is the
            // text GenerateEnemy compares against.
            faceNode.InnerText = Convert.ToString(toAdd.FaceDirection);
            node.AppendChild(faceNode);

            XmlElement waitTimeNode = data.CreateElement("MaxWaitTime");
            waitTimeNode.InnerText = Convert.ToString(toAdd.MaxWaitTime);
            node.AppendChild(waitTimeNode);

            XmlElement moveSpeedNode = data.CreateElement("MoveSpeed");
            moveSpeedNode.InnerText = Convert.ToString(toAdd.MoveSpeed);
            node.AppendChild(moveSpeedNode);

            XmlElement moveSpeedyNode = data.CreateElement("MoveSpeed_Y");
            moveSpeedyNode.InnerText = Convert.ToString(toAdd.MoveSpeed_Y);
            node.AppendChild(moveSpeedyNode);

            XmlElement startYNode = data.CreateElement("StartPosY");
            startYNode.InnerText = Convert.ToString(toAdd.StartPosY);
            node.AppendChild(startYNode);

            XmlElement endYNode = data.CreateElement("EndPosY");
            endYNode.InnerText = Convert.ToString(toAdd.EndPosY);
            node.AppendChild(endYNode);

            XmlElement notOnGroundNode = data.CreateElement("NotOnGround");
            notOnGroundNode.InnerText = Convert.ToString(toAdd.NotOnGround);
            node.AppendChild(notOnGroundNode);

            XmlElement killableNode = data.CreateElement("Killable");
            killableNode.InnerText = Convert.ToString(toAdd.Killable);
            node.AppendChild(killableNode);

            XmlElement followsGravityNode = data.CreateElement ("FollowsGravity");
            followsGravityNode.InnerText = Convert.ToString(toAdd.FollowsGravity);
            node.AppendChild(followsGravityNode);

            XmlElement visibleNode = data.CreateElement("Visible");
            visibleNode.InnerText = Convert.ToString(toAdd.Visible);
            node.AppendChild(visibleNode);

            XmlElement nameNode = data.CreateElement("Name");
            nameNode.InnerText = Convert.ToString(toAdd.Name);
            node.AppendChild(nameNode);

            XmlNode eventsNode = data.CreateElement("Events");
            foreach (Event ev in toAdd.Event) {
                eventsNode.AppendChild(GenerateEventNode(data, ev));
            }
            node.AppendChild(eventsNode);

            return node;
        }

        /// <summary>
        /// Writes layers in list order, each with its position i as Index. GenerateLayer ignores
        /// Index and GenerateLayers rebuilds the list in document order, so the order of the
        /// elements in the file decides the loaded order, not the Index value.
        /// </summary>
        private XmlNode GenerateLayersNode(XmlDocument data)
        {
            XmlNode node = data.CreateElement("Layers");

            for (int i = 0; i < toHandle.Layers.Count; i++)
            {
                node.AppendChild(GenerateLayerNode(data, toHandle.Layers[i], i));
            }

            return node;
        }

        /// <summary>
        /// Writes one layer's texture and its two scroll rates; each rate is a float in the current
        /// culture's format.
        /// </summary>
        private XmlNode GenerateLayerNode(XmlDocument data, Layer toAdd, int index)
        {
            XmlNode node = data.CreateElement("Layer");

            XmlElement indexNode = data.CreateElement("Index");
            indexNode.InnerText = Convert.ToString(index);
            node.AppendChild(indexNode);

            XmlElement textureNode = data.CreateElement("TextureName");
            textureNode.InnerText = toAdd.TextureName;
            node.AppendChild(textureNode);

            XmlElement scrollRateXNode = data.CreateElement("ScrollRateX");
            scrollRateXNode.InnerText = Convert.ToString(toAdd.ScrollRateX);
            node.AppendChild (scrollRateXNode);

            XmlElement scrollRateYNode = data.CreateElement("ScrollRateY");
            scrollRateYNode.InnerText = Convert.ToString(toAdd.ScrollRateY);
            node.AppendChild (scrollRateYNode);

            return node;
        }

        /// <summary>
        /// Writes the two sound names as plain text; GenerateSounds assigns them back without
        /// conversion.
        /// </summary>
        private XmlNode GenerateSoundsNode(XmlDocument data)
        {
            XmlNode node = data.CreateElement("Sounds");

            XmlElement levelSoundNode = data.CreateElement("LevelSound");
            levelSoundNode.InnerText = toHandle.LevelSound;
            node.AppendChild(levelSoundNode);

            XmlElement exitReachedSoundNode = data.CreateElement("ExitReachedSound");
            exitReachedSoundNode.InnerText = toHandle.ExitReachedSound;
            node.AppendChild(exitReachedSoundNode);

            return node;
        }

        /// <summary>
        /// Writes an event's ActivationArea by enum name, its Name and its list of vectors. The
        /// three children are created first and appended at the end, so the file order is
        /// ActivationArea, Name, EventVectors; GenerateEvent matches each child by name and does
        /// not depend on that order.
        /// </summary>
        private XmlNode GenerateEventNode(XmlDocument data, Event toAdd)
        {
            XmlNode node = data.CreateElement("Event");

            XmlElement activationAreaNode = data.CreateElement("ActivationArea");
            activationAreaNode.InnerText = toAdd.ActivationArea.ToString();

            XmlElement nameNode = data.CreateElement("Name");
            nameNode.InnerText = toAdd.Name;

            XmlNode eventVectorsNode = data.CreateElement("EventVectors");
            // Each vector becomes its own EventVector element; the EventVectors list must be
            // non-null for the foreach to run.
            foreach (EventVector ev in toAdd.EventVectors) {
                eventVectorsNode.AppendChild(GenerateEventVectorNode(data, ev));
            }

            node.AppendChild(activationAreaNode);
            node.AppendChild(nameNode);
            node.AppendChild(eventVectorsNode);
            return node;
        }

        private XmlNode GenerateActivationAreaNode(XmlDocument data, ActivationArea toAdd)
        {
            XmlNode node = data.CreateElement("ActivationAreaNode");

            node.InnerText = toAdd.ToString();
            return node;
        }

        /// <summary>
        /// Each vector records an Object name, a ScriptEvent string, RequiresObject, a tile
        /// coordinate and an action. RequiresObject goes through Convert.ToString here, and
        /// GenerateEventVector assigns the element text back to it directly.
        /// </summary>
        private XmlNode GenerateEventVectorNode(XmlDocument data, EventVector toAdd)
        {
            XmlNode node = data.CreateElement("EventVector");

            XmlElement objectNode = data.CreateElement("Object");
            objectNode.InnerText = toAdd.Object;
            node.AppendChild(objectNode);

            XmlElement scriptEventNode = data.CreateElement("ScriptEvent");
            scriptEventNode.InnerText = toAdd.ScriptEvent;
            node.AppendChild(scriptEventNode);

            XmlElement reqObjectNode = data.CreateElement("RequiresObject");
            reqObjectNode.InnerText = Convert.ToString(toAdd.RequiresObject);
            node.AppendChild(reqObjectNode);

            XmlElement tileXNode = data.CreateElement("TileX");
            tileXNode.InnerText = Convert.ToString(toAdd.TileX);
            node.AppendChild(tileXNode);

            XmlElement tileYNode = data.CreateElement("TileY");
            tileYNode.InnerText = Convert.ToString(toAdd.TileY);
            node.AppendChild(tileYNode);

            // The EventAction element is appended last, after the tile coordinates, and holds the
            // action as text rather than child elements.
            node.AppendChild(GenerateEventActionNode(data, toAdd.EventAction));

            return node;
        }

        /// <summary>
        /// Stores the action as its enum member name in the element text. GenerateEventAction maps
        /// the name back, and any name it does not list loads as Hide.
        /// </summary>
        private XmlNode GenerateEventActionNode(XmlDocument data, EventAction toAdd)
        {
            XmlNode node = data.CreateElement("EventAction");
            node.InnerText = toAdd.ToString();
            return node;
        }

        /// <summary>
        /// Writes one RotationNode element per entry in the level's RotatingNodes list, in list
        /// order.
        /// </summary>
        private XmlNode GenerateRotationNodesNode(XmlDocument data)
        {
            XmlNode node = data.CreateElement("RotationNodes");

            foreach (RotationNode rn in toHandle.RotatingNodes)
            {
                node.AppendChild(GenerateRotationNodeNode(data, rn));
            }

            return node;
        }

        private XmlNode GenerateRotationNodeNode(XmlDocument data, RotationNode toAdd)
        {
            XmlNode node = data.CreateElement("RotationNode");
            
            XmlElement objectsNode = data.CreateElement("Objects");
            foreach (RotatingObject ro in toAdd.Objects)
            {
                objectsNode.AppendChild(GenerateRotatingObjectNode(data, ro));
            }

            XmlElement positionNode = data.CreateElement("Position");
            XmlElement xPosNode = data.CreateElement("X");
            xPosNode.InnerText = Convert.ToString(toAdd.Position.X);
            XmlElement yPosNode = data.CreateElement("Y");
            yPosNode.InnerText = Convert.ToString(toAdd.Position.Y);
            positionNode.AppendChild(xPosNode);
            positionNode.AppendChild(yPosNode);

            XmlElement tileXNode = data.CreateElement("TileX");
            tileXNode.InnerText = Convert.ToString(toAdd.TileX);
            XmlElement tileYNode = data.CreateElement("TileY");
            tileYNode.InnerText = Convert.ToString(toAdd.TileY);


            node.AppendChild(tileXNode);
            node.AppendChild(tileYNode);
            node.AppendChild(objectsNode);
            node.AppendChild(positionNode);

            return node;
        }

        /// <summary>
        /// Writes one rotating object's texture, speed, angle, radius, rotation direction and
        /// visibility. Rotation is a FaceDirection written by member name, and
        /// GenerateRotatingObject accepts only Left and Right for it.
        /// </summary>
        private XmlNode GenerateRotatingObjectNode(XmlDocument data, RotatingObject toAdd)
        {
            XmlNode node = data.CreateElement("RotatingObject");

            XmlNode textureNode = data.CreateElement("TextureName");
            XmlNode speedNode = data.CreateElement("Speed");
            XmlNode angleNode = data.CreateElement("Angle");
            XmlNode radiusNode = data.CreateElement("Radius");
            XmlNode rotationNode = data.CreateElement("Rotation");
            XmlElement visibleNode = data.CreateElement("Visible");

            textureNode.InnerText = toAdd.TextureName;
            speedNode.InnerText = Convert.ToString(toAdd.Speed);
            angleNode.InnerText = Convert.ToString(toAdd.Angle);
            radiusNode.InnerText = Convert.ToString(toAdd.Radius);
            rotationNode.InnerText = Convert.ToString(toAdd.Rotation);
            visibleNode.InnerText = Convert.ToString(toAdd.Visible);

            node.AppendChild(textureNode);
            node.AppendChild(speedNode);
            node.AppendChild(angleNode);
            node.AppendChild(radiusNode);
            node.AppendChild(rotationNode);
            node.AppendChild(visibleNode);

            return node;
        }

        /// <summary>
        /// Writes one ParticleSetting element per entry in the level's ParticleSettings list, in
        /// list order.
        /// </summary>
        private XmlNode GenerateParticleSettingsNode(XmlDocument data)
        {
            XmlNode node = data.CreateElement("ParticleSettings");

            foreach (ParticleSettings ps in toHandle.ParticleSettings)
            {
                node.AppendChild(GenerateParticleSettingNode(data, ps));
            }

            return node;
        }

        /// <summary>
        /// Writes one simple particle setting. Its type element is named Particletype with a
        /// lowercase t, and GenerateParticleSetting accepts both that spelling and ParticleType.
        /// ParticleType and EmitterPosition are written by enum member name and mapped back through
        /// string switches on load.
        /// </summary>
        private XmlNode GenerateParticleSettingNode(XmlDocument data, ParticleSettings ps)
        {
            XmlNode node = data.CreateElement("ParticleSetting");

            XmlNode nameNode = data.CreateElement("Name");
            nameNode.InnerText = ps.Name;
            node.AppendChild(nameNode);

            XmlNode typeNode = data.CreateElement("Particletype");
            typeNode.InnerText = ps.ParticleType.ToString ();
            node.AppendChild(typeNode);

            XmlNode changingColorNode = data.CreateElement("ChangingColor");
            changingColorNode.InnerText = Convert.ToString(ps.ChangingColor);
            node.AppendChild(changingColorNode);

            XmlNode numberParticlesNode = data.CreateElement("NumberParticles");
            numberParticlesNode.InnerText = Convert.ToString (ps.NumberParticles);
            node.AppendChild(numberParticlesNode);

            XmlNode increaseParticlesNode = data.CreateElement("IncreaseParticles");
            increaseParticlesNode.InnerText = Convert.ToString(ps.IncreaseParticles);
            node.AppendChild(increaseParticlesNode);

            XmlNode TTLNode = data.CreateElement("TTL");
            TTLNode.InnerText = Convert.ToString(ps.TTL);
            node.AppendChild(TTLNode);

            XmlNode posNode = data.CreateElement("EmitterPosition");
            posNode.InnerText = ps.EmitterPosition.ToString ();
            node.AppendChild(posNode);

            XmlNode objNode = data.CreateElement("Object");
            objNode.InnerText = ps.Object;
            node.AppendChild(objNode);

            XmlNode startsLevelNode = data.CreateElement("StartsWithLevel");
            startsLevelNode.InnerText = Convert.ToString(ps.StartsWithLevel);
            node.AppendChild(startsLevelNode);

            // The texture list goes into a nested Textures element, which GenerateParticleTextures
            // turns back into a new list.
            node.AppendChild(GenerateParticleTexturesNode(data, ps.Textures));

            return node;
        }

        /// <summary>
        /// Writes one Texture element per string, in order. An empty list gives an empty Textures
        /// element, which loads back as an empty list.
        /// </summary>
        private XmlNode GenerateParticleTexturesNode(XmlDocument data, List<string> textures)
        {
            XmlNode node = data.CreateElement("Textures");

            foreach (string s in textures)
            {
                XmlNode textureNode = data.CreateElement("Texture");
                textureNode.InnerText = s;
                node.AppendChild(textureNode);
            }

            return node;
        }

        /// <summary>
        /// Writes one AdvancedParticleSetting element per entry in the level's
        /// AdvancedParticleSettings list, in list order.
        /// </summary>
        private XmlNode GenerateAdvancedParticleSettingsNode(XmlDocument data)
        {
            XmlNode node = data.CreateElement("AdvancedParticleSettings");

            foreach (AdvancedParticleSettings ps in toHandle.AdvancedParticleSettings)
            {
                node.AppendChild(GenerateAdvancedParticleSettingNode(data, ps));
            }

            return node;
        }

        /// <summary>
        /// Writes name, one texture, type, effect count, continuity flag, period, scale, emitter
        /// position, object and start flag. Here the type element is named ParticleType and the
        /// texture is a single string rather than a list, which differs from the simple settings.
        /// </summary>
        private XmlNode GenerateAdvancedParticleSettingNode(XmlDocument data, AdvancedParticleSettings ps)
        {
            XmlNode node = data.CreateElement("AdvancedParticleSetting");

            XmlNode nameNode = data.CreateElement("Name");
            nameNode.InnerText = ps.Name;
            node.AppendChild(nameNode);

            XmlNode textureNode = data.CreateElement("Texture");
            textureNode.InnerText = ps.Texture;
            node.AppendChild(textureNode);

            XmlNode typeNode = data.CreateElement("ParticleType");
            typeNode.InnerText = ps.ParticleType.ToString();
            node.AppendChild(typeNode);

            XmlNode numberParticlesNode = data.CreateElement("NumberEffects");
            numberParticlesNode.InnerText = Convert.ToString(ps.NumberEffects);
            node.AppendChild(numberParticlesNode);

            XmlNode isContNode = data.CreateElement("IsContinous");
            isContNode.InnerText = Convert.ToString(ps.IsContinous);
            node.AppendChild(isContNode);

            XmlNode perNode = data.CreateElement("Period");
            perNode.InnerText = Convert.ToString(ps.Period);
            node.AppendChild(perNode);

            XmlNode scaleNode = data.CreateElement("Scale");
            scaleNode.InnerText = Convert.ToString(ps.Scale);
            node.AppendChild(scaleNode);

            XmlNode posNode = data.CreateElement("EmitterPosition");
            posNode.InnerText = ps.EmitterPosition.ToString();
            node.AppendChild(posNode);

            XmlNode objNode = data.CreateElement("Object");
            objNode.InnerText = ps.Object;
            node.AppendChild(objNode);

            XmlNode startsLevelNode = data.CreateElement("StartsWithLevel");
            startsLevelNode.InnerText = Convert.ToString(ps.StartsWithLevel);
            node.AppendChild(startsLevelNode);

            return node;
        }

        /// <summary>
        /// Parses the file at the path and applies each top-level section to the attached level in
        /// document order. Parse or conversion errors throw partway through, and any sections
        /// already applied stay on the level.
        /// </summary>
        public void Load(string file)
        {
            XmlDocument data = new XmlDocument();
            // With no resolver, the parser does not fetch external resources, such as a DTD, that
            // the file refers to.
            data.XmlResolver = null;
            data.Load(file);

            // The root is taken as the document's second child, which matches the layout Save
            // writes: the declaration first, then the root. A file whose first child is not the
            // declaration does not have the root at this index.
            XmlNode root = data.ChildNodes[1];
            XmlNodeList levelNodes = root.ChildNodes;

            // Sections are applied in the order they appear in the file. Sections missing from the
            // file leave the matching parts of the level untouched, and LoadSection ignores
            // element names it does not know.
            foreach (XmlNode node in levelNodes)
            {
                LoadSection(node);
            }
        }

        /// <summary>
        /// Same steps as Load(string), reading from a stream instead of a path. A change to root
        /// lookup or section dispatch has to be made in both overloads.
        /// </summary>
        public void Load(System.IO.Stream file)
        {
            XmlDocument data = new XmlDocument();
            data.XmlResolver = null;
            data.Load(file);

            XmlNode root = data.ChildNodes[1];
            XmlNodeList levelNodes = root.ChildNodes;

            foreach (XmlNode node in levelNodes)
            {
                LoadSection(node);
            }
        }

        /// <summary>
        /// Dispatches one top-level element by its exact, case-sensitive name. CollectedItems, Gems
        /// and Enemies add to lists already on the level, while Tiles, Layers, RotationNodes and
        /// both particle settings replace the array or list. Loading into a level that already
        /// holds gems or enemies therefore keeps them alongside the loaded ones.
        /// </summary>
        private void LoadSection(XmlNode node)
        {
            switch (node.Name)
            {
                case "Level":
                    GenerateLevel(node);
                    break;
                case "Layers":
                    GenerateLayers(node);
                    break;
                case "CollectedItems":
                    GenerateCollectedItems(node);
                    break;
                case "Player":
                    GeneratePlayer(node);
                    break;
                case "Tiles":
                    GenerateTiles(node);
                    break;
                case "Gems":
                    GenerateGems(node);
                    break;
                case "Enemies":
                    GenerateEnemies(node);
                    break;
                case "Sounds":
                    GenerateSounds(node);
                    break;
                case "RotationNodes":
                    GenerateRotationNodes(node);
                    break;
                case "ParticleSettings":
                    GenerateParticleSettings(node);
                    break;
                case "AdvancedParticleSettings":
                    GenerateAdvancedParticleSettings(node);
                    break;
            }
        }

        /// <summary>
        /// Each known child overwrites one level field, and a missing child leaves its field
        /// unchanged. Convert.ToInt32 and TimeSpan.Parse throw on text they cannot read, such as an
        /// empty element, which stops the load partway.
        /// </summary>
        private void GenerateLevel(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "StartX":
                        toHandle.StartX = Convert.ToInt32(node.InnerText);
                        break;
                    case "StartY":
                        toHandle.StartY = Convert.ToInt32(node.InnerText);
                        break;
                    case "ExitX":
                        toHandle.ExitX = Convert.ToInt32(node.InnerText);
                        break;
                    case "ExitY":
                        toHandle.ExitY = Convert.ToInt32(node.InnerText);
                        break;
                    case "TimeRemaining":
                        toHandle.TimeRemaining = TimeSpan.Parse(node.InnerText);
                        break;
                    case "UsingTimeRemaining":
                        // Boolean.Parse accepts True or False in any letter case, which matches
                        // what ToString wrote.
                        toHandle.UsingTimeRemaining = Boolean.Parse(node.InnerText);
                        break;
                }
            }
        }

        /// <summary>
        /// Appends each CollectedItem's text to the level's existing list without clearing it
        /// first, so duplicates, and items already present before the load, are all kept.
        /// </summary>
        private void GenerateCollectedItems(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                if (node.Name == "CollectedItem")
                {
                    toHandle.CollectedItems.Add(node.InnerText);
                }
            }
        }

        /// <summary>
        /// Assigns the two sound names as plain text; an absent element leaves the current name in
        /// place.
        /// </summary>
        private void GenerateSounds(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "LevelSound":
                        toHandle.LevelSound = node.InnerText;
                        break;
                    case "ExitReachedSound":
                        toHandle.ExitReachedSound = node.InnerText;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the nine movement values on the existing Player, parsing each value as a double and
        /// narrowing it to float. The PositionX and PositionY cases do nothing, so the player's
        /// position is not taken from the file.
        /// </summary>
        private void GeneratePlayer(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "PositionX":
                        break;
                    case "PositionY":
                        break;
                    case "MoveAcceleration":
                        toHandle.Player.MoveAcceleration = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "MaxMoveSpeed":
                        toHandle.Player.MaxMoveSpeed = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "GroundDragFactor":
                        toHandle.Player.GroundDragFactor = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "AirDragFactor":
                        toHandle.Player.AirDragFactor = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "MaxJumpTime":
                        toHandle.Player.MaxJumpTime = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "JumpLaunchVelocity":
                        toHandle.Player.JumpLaunchVelocity = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "GravityAcceleration":
                        toHandle.Player.GravityAcceleration = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "MaxFallSpeed":
                        toHandle.Player.MaxFallSpeed = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "JumpControlPower":
                        toHandle.Player.JumpControlPower = (float)Convert.ToDouble(node.InnerText);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the grid in two passes over the same children. The first pass finds the dimensions
        /// X and Y, each defaulting to 1 when absent. Only then can the array be allocated, and the
        /// second pass fills it from the Tile elements. Because of the two passes, X and Y need not
        /// come before the tiles in the file. Cells with no Tile element stay null.
        /// </summary>
        private void GenerateTiles(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            int sizeX = 1;
            int sizeY = 1;

            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "X":
                        sizeX = Convert.ToInt32(node.InnerText);
                        break;
                    case "Y":
                        sizeY = Convert.ToInt32(node.InnerText);
                        break;
                }
            }

            // Replaces the level's whole grid. A Tile element whose PosX or PosY falls outside
            // these sizes makes GenerateTile's store throw IndexOutOfRangeException; for a 3 by 2
            // grid, PosY 2 is already out of range.
            toHandle.tiles = new Tile[sizeX, sizeY];
            foreach (XmlNode node in values)
            {
                if (node.Name == "Tile")
                {
                    GenerateTile(node);
                }
            }
        }

        /// <summary>
        /// Builds one tile from a Tile element and stores it at its PosX, PosY slot. A first pass
        /// looks for an Active child, which Save writes only for elevators, and if one is found it
        /// replaces the plain Tile with an Elevator. The second pass then sets fields by element
        /// name, with PosX and PosY defaulting to 0 when absent.
        /// </summary>
        private void GenerateTile(XmlNode data)
        {
            Tile toAddTile = new Tile();

            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                if (node.Name.Equals("Active"))
                {

                    // The Elevator is created before any field is set. If the type were swapped
                    // after the second pass, the values already assigned to the plain Tile would
                    // be lost.
                    toAddTile = new Elevator();
                    
                }
            }
            int posX = 0;
            int posY = 0;

            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "TextureName":
                        toAddTile.TextureName = node.InnerText;
                        break;
                    case "X":
                        // Empty X or Y text is skipped rather than parsed, because Convert.ToInt32
                        // throws on an empty string; the property then keeps the value the
                        // constructor gave it.
                        if (string.IsNullOrEmpty(node.InnerText))
                        {
                            break;
                        }
                        toAddTile.X = Convert.ToInt32(node.InnerText);
                        break;
                    case "Y":
                        if (string.IsNullOrEmpty(node.InnerText))
                        {
                            break;
                        }
                        toAddTile.Y = Convert.ToInt32(node.InnerText);
                        break;
                    case "Collision":
                        // Maps the name written by GenerateTileNode back to TileCollision. Text
                        // that matches none of the seven names leaves Collision at the value the
                        // constructor gave it.
                        switch (node.InnerText)
                        {
                            case "Hidden":
                                toAddTile.Collision = TileCollision.Hidden;
                                break;
                            case "Impassable":
                                toAddTile.Collision = TileCollision.Impassable;
                                break;
                            case "Passable":
                                toAddTile.Collision = TileCollision.Passable;
                                break;
                            case "Platform":
                                toAddTile.Collision = TileCollision.Platform;
                                break;
                            case "Destructible":
                                toAddTile.Collision = TileCollision.Destructible;
                                break;
                            case "Evading":
                                toAddTile.Collision = TileCollision.Evading;
                                break;
                            case "Unstable":
                                toAddTile.Collision = TileCollision.Unstable;
                                break;
                        }
                        break;
                    case "PosX":
                        posX = Convert.ToInt32(node.InnerText);
                        break;
                    case "PosY":
                        posY = Convert.ToInt32(node.InnerText);
                        break;
                    case "Events":
                        // GenerateEvents always returns a new list, so the tile's Event list is
                        // replaced, and is empty when the Events element has no Event children.
                        toAddTile.Event = GenerateEvents(node);
                        break;
                    // The Elevator casts in this and the following cases hold because an Active
                    // child, if present anywhere among the children, already made the first pass
                    // create an Elevator. An elevator field written for a tile without Active
                    // would make its cast throw InvalidCastException.
                    case "Active":
                        ((Elevator)toAddTile).Active = Convert.ToBoolean(node.InnerText);
                        break;
                    case "DirectionH":
                        ((Elevator)toAddTile).DirectionH = GenerateElevatorDirectionH(node.InnerText);
                        break;
                    case "DirectionV":
                        ((Elevator)toAddTile).DirectionV = GenerateElevatorDirectionV(node.InnerText);
                        break;
                    // StartPos and EndPos are read through GenerateTilePosition, which reaches
                    // into the nested TilePosition element to get X and Y.
                    case "StartPos":
                        ((Elevator)toAddTile).StartPos = GenerateTilePosition(node);
                        break;
                    case "EndPos":
                        ((Elevator)toAddTile).EndPos = GenerateTilePosition(node);
                        break;
                }
            }

            // The tile is stored unless it has no TextureName and a non-default Collision. A
            // textured tile is always stored. An untextured tile with default Collision is stored
            // too. Only an untextured tile with another Collision is dropped, and its cell stays
            // null. An element holding only PosX and PosY sets neither field, so whether it is
            // stored depends on the values the constructor gives them.
            if (toAddTile.TextureName != null || (toAddTile.TextureName == null && toAddTile.Collision == default(TileCollision)))
            {
                toHandle.tiles[posX, posY] = toAddTile;
            }
        }

        /// <summary>
        /// Reads the X and Y that sit one level down, inside the TilePosition child of a StartPos
        /// or EndPos element. For StartPos holding TilePosition with X 3 and Y 7, it returns X 3, Y
        /// 7. It loops over every child's children, so a later coordinate overwrites an earlier
        /// one, and missing values stay as new TilePosition() left them.
        /// </summary>
        private TilePosition GenerateTilePosition(XmlNode data)
        {
            TilePosition toReturn = new TilePosition();

            XmlNodeList values = data.ChildNodes;

            foreach(XmlNode node in values)
            {
                XmlNodeList value = node.ChildNodes;

                foreach (XmlNode coordinateNode in value)
                {
                    switch (coordinateNode.Name)
                    {
                        case "X":
                            toReturn.X = Convert.ToInt32(coordinateNode.InnerText);
                            break;
                        case "Y":
                            toReturn.Y = Convert.ToInt32(coordinateNode.InnerText);
                            break;
                    }
                }
            }
            
            return toReturn;
        }

        /// <summary>
        /// Maps None, Left or Right to ElevatorDirectionH; any other text, including empty text,
        /// returns None.
        /// </summary>
        private ElevatorDirectionH GenerateElevatorDirectionH(string data)
        {
            ElevatorDirectionH toReturn = ElevatorDirectionH.None;

            switch (data)
            {
                case "None":
                    toReturn = ElevatorDirectionH.None;
                    break;
                case "Left":
                    toReturn = ElevatorDirectionH.Left;
                    break;
                case "Right":
                    toReturn = ElevatorDirectionH.Right;
                    break;
            }

            return toReturn;
        }

        /// <summary>
        /// Maps None, Up or Down to ElevatorDirectionV; any other text, including empty text,
        /// returns None.
        /// </summary>
        private ElevatorDirectionV GenerateElevatorDirectionV(string data)
        {
            ElevatorDirectionV toReturn = ElevatorDirectionV.None;

            switch (data)
            {
                case "None":
                    toReturn = ElevatorDirectionV.None;
                    break;
                case "Up":
                    toReturn = ElevatorDirectionV.Up;
                    break;
                case "Down":
                    toReturn = ElevatorDirectionV.Down;
                    break;
            }

            return toReturn;
        }

        /// <summary>
        /// Builds a gem for each Gem child; other child names are skipped.
        /// </summary>
        private void GenerateGems(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                if (node.Name == "Gem")
                {
                    GenerateGem(node);
                }
            }
        }

        /// <summary>
        /// Creates a Gem bound to the level through its constructor and fills its fields by element
        /// name. The gem is added to the existing gems list only when TextureName is non-null and
        /// non-empty, so a gem without a texture is dropped without any error.
        /// </summary>
        private void GenerateGem(XmlNode data)
        {
            Gem toAdd = new Gem(toHandle);

            XmlNodeList values = data.ChildNodes;
            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "TileX":
                        toAdd.tileX = Convert.ToInt32(node.InnerText);
                        break;
                    case "TileY":
                        toAdd.tileY = Convert.ToInt32(node.InnerText);
                        break;
                    case "TextureName":
                        toAdd.TextureName = node.InnerText;
                        break;
                    case "collectedSoundName":
                        toAdd.CollectedSoundName = node.InnerText;
                        break;
                    case "Bounce":
                        // Bounce is parsed as a double in the current culture and narrowed to
                        // float, matching how GenerateGemNode wrote it.
                        toAdd.Bounce = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "NoBounce":
                        toAdd.NoBounce = Convert.ToBoolean(node.InnerText);
                        break;
                    case "Deadly":
                        toAdd.Deadly = Convert.ToBoolean(node.InnerText);
                        break;
                    case "Events":
                        toAdd.Event = GenerateEvents(node);
                        break;
                    case "Visible":
                        toAdd.Visible = Convert.ToBoolean(node.InnerText);
                        break;
                    case "Collectable":
                        toAdd.Collectable = Convert.ToBoolean(node.InnerText);
                        break;
                    case "Name":
                        toAdd.Name = node.InnerText;
                        break;
                }
            }

            // This texture check is the only filter on gems; no other field is validated before
            // the gem joins the level.
            if (toAdd.TextureName != null && !toAdd.TextureName.Equals(""))
            {
                toHandle.gems.Add(toAdd);
            }
        }

        /// <summary>
        /// Builds an enemy for each Enemy child; other child names are skipped.
        /// </summary>
        private void GenerateEnemies(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                if (node.Name == "Enemy")
                {
                    GenerateEnemy(node);
                }
            }
        }

        /// <summary>
        /// Builds one enemy, links it to the level before reading any field, and appends it to the
        /// existing enemies list. Fields are set by element name, and any that are absent keep the
        /// values the Enemy constructor set.
        /// </summary>
        private void GenerateEnemy(XmlNode data)
        {
            Enemy toAdd = new Enemy();
            toAdd.Level = toHandle;
            XmlNodeList values = data.ChildNodes;
            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "TileX":
                        toAdd.tileX = Convert.ToInt32(node.InnerText);
                        break;
                    case "TileY":
                        toAdd.tileY = Convert.ToInt32(node.InnerText);
                        break;
                    case "TextureName":
                        toAdd.TextureName = node.InnerText;
                        break;
                    case "SpriteSet":
                        toAdd.SpriteSet = node.InnerText;
                        break;
                    case "FaceDirection":
                        // Only Left and Right are recognised; any other text leaves FaceDirection
                        // as the constructor set it.
                        if (node.InnerText.Equals("Left"))
                        {
                            toAdd.FaceDirection = FaceDirection.Left;
                        }
                        if (node.InnerText.Equals("Right"))
                        {
                            toAdd.FaceDirection = FaceDirection.Right;
                        }
                        break;
                    case "MaxWaitTime":
                        toAdd.MaxWaitTime = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "MoveSpeed":
                        toAdd.MoveSpeed = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "MoveSpeed_Y":
                        toAdd.MoveSpeed_Y = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "StartPosY":
                        toAdd.StartPosY = Convert.ToInt32(node.InnerText);
                        break;
                    case "EndPosY":
                        toAdd.EndPosY = Convert.ToInt32(node.InnerText);
                        break;
                    case "NotOnGround":
                        toAdd.NotOnGround = Convert.ToBoolean(node.InnerText);
                        break;
                    case "Killable":
                        toAdd.Killable = Convert.ToBoolean(node.InnerText);
                        break;
                    case "FollowsGravity":
                        toAdd.FollowsGravity = Convert.ToBoolean(node.InnerText);
                        break;
                    case "Visible":
                        toAdd.Visible = Convert.ToBoolean(node.InnerText);
                        break;
                    case "Name":
                        toAdd.Name = node.InnerText;
                        break;
                    case "Events":
                        toAdd.Event = GenerateEvents(node);
                        break;
                }
            }

            // The lookup runs after all fields are read, so it uses the loaded tileX and tileY. It
            // needs the Tiles section to be loaded first and the coordinates to lie inside the
            // grid; otherwise it throws. A null cell there gives a null startTile.
            toAdd.startTile = toHandle.tiles[toAdd.tileX, toAdd.tileY];

            toHandle.enemies.Add(toAdd);
        }

        /// <summary>
        /// Collects one Event per Event child and returns a new list every time, empty when there
        /// are none; the caller replaces its Event list with it.
        /// </summary>
        private List<Event> GenerateEvents(XmlNode data)
        {
            List<Event> toReturn = new List<Event>();

            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                if (node.Name == "Event")
                {
                    toReturn.Add(GenerateEvent(node));
                }
            }
            
            return toReturn;
        }

        /// <summary>
        /// Sets Name, ActivationArea and EventVectors by element name. An absent EventVectors
        /// leaves whatever list new Event() created.
        /// </summary>
        private Event GenerateEvent(XmlNode data)
        {
            Event toReturn = new Event();

            XmlNodeList values = data.ChildNodes;
            foreach(XmlNode node in values)
            {
                switch(node.Name)
                {
                    case "Name":
                        toReturn.Name = node.InnerText;
                        break;
                    case "ActivationArea":
                        toReturn.ActivationArea = GenerateActivationArea(node.InnerText);
                        break;
                    case "EventVectors":
                        toReturn.EventVectors = GenerateEventVectors(node);
                        break;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Collects one EventVector per EventVector child into a new list, skipping other names;
        /// the result can be empty.
        /// </summary>
        private List<EventVector> GenerateEventVectors(XmlNode data)
        {
            List<EventVector> toReturn = new List<EventVector>();

            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                if (node.Name == "EventVector")
                {
                    toReturn.Add(GenerateEventVector(node));
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Fills one vector by element name. TileX and TileY go through Convert.ToInt32, which
        /// throws on empty text, while Object, ScriptEvent and RequiresObject are taken as text.
        /// </summary>
        private EventVector GenerateEventVector(XmlNode data)
        {
            EventVector toReturn = new EventVector();

            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "Object":
                        toReturn.Object = node.InnerText;
                        break;
                    case "ScriptEvent":
                        toReturn.ScriptEvent = node.InnerText;
                        break;
                    case "RequiresObject":
                        toReturn.RequiresObject = node.InnerText;
                        break;
                    case "TileX":
                        toReturn.TileX = Convert.ToInt32(node.InnerText);
                        break;
                    case "TileY":
                        toReturn.TileY = Convert.ToInt32(node.InnerText);
                        break;
                    case "EventAction":
                        toReturn.EventAction = GenerateEventAction(node.InnerText);
                        break;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Maps the six area names back to ActivationArea. Unknown or empty text returns Left, the
        /// same value a file that says Left produces.
        /// </summary>
        private ActivationArea GenerateActivationArea(string value)
        {
            ActivationArea toReturn = ActivationArea.Left;

            switch (value)
            {
                case "Left":
                    toReturn = ActivationArea.Left;
                    break;
                case "Right":
                    toReturn = ActivationArea.Right;
                    break;
                case "Top":
                    toReturn = ActivationArea.Top;
                    break;
                case "Bottom":
                    toReturn = ActivationArea.Bottom;
                    break;
                case "Always":
                    toReturn = ActivationArea.Always;
                    break;
                case "KeyDownPressed":
                    toReturn = ActivationArea.KeyDownPressed;
                    break;
            }

            return toReturn;
        }

        /// <summary>
        /// Maps the 23 listed action names back to EventAction, and any other text returns Hide.
        /// Save writes whatever member name an event holds, so a new EventAction member needs a
        /// case here, or it loads as Hide.
        /// </summary>
        private EventAction GenerateEventAction(string value)
        {
            EventAction toReturn = EventAction.Hide;

            switch (value)
            {
                case "Hide":
                    toReturn = EventAction.Hide;
                    break;
                case "Show":
                    toReturn = EventAction.Show;
                    break;
                case "Destroy":
                    toReturn = EventAction.Destroy;
                    break;
                case "FallDown":
                    toReturn = EventAction.FallDown;
                    break;
                case "BecomeDeadly":
                    toReturn = EventAction.BecomeDeadly;
                    break;
                case "BecomeFriendly":
                    toReturn = EventAction.BecomeFriendly;
                    break;
                case "Explode":
                    toReturn = EventAction.Explode;
                    break;
                case "CheckPoint":
                    toReturn = EventAction.CheckPoint;
                    break;
                case "ExecuteScript":
                    toReturn = EventAction.ExecuteScript;
                    break;
                case "ExecuteEvent":
                    toReturn = EventAction.ExecuteEvent;
                    break;
                case "PortToLevel":
                    toReturn = EventAction.PortToLevel;
                    break;
                case "PlaySound":
                    toReturn = EventAction.PlaySound;
                    break;
                case "PlayMusic":
                    toReturn = EventAction.PlayMusic;
                    break;
                case "WriteText":
                    toReturn = EventAction.WriteText;
                    break;
                case "PsychoMode":
                    toReturn = EventAction.PsychoMode;
                    break;
                case "Jump":
                    toReturn = EventAction.Jump;
                    break;
                case "StopPsychoMode":
                    toReturn = EventAction.StopPsychoMode;
                    break;
                case "SpawnObject":
                    toReturn = EventAction.SpawnObject;
                    break;
                case "SpawnEnemy":
                    toReturn = EventAction.SpawnEnemy;
                    break;
                case "FireParticles":
                    toReturn = EventAction.FireParticles;
                    break;
                case "ActivateParticles":
                    toReturn = EventAction.ActivateParticles;
                    break;
                case "DisableParticles":
                    toReturn = EventAction.DisableParticles;
                    break;
                case "Shoot":
                    toReturn = EventAction.Shoot;
                    break;
            }

            return toReturn;
        }

        /// <summary>
        /// Builds a new list from the RotationNode children and replaces the level's RotatingNodes
        /// with it; an empty section clears the list.
        /// </summary>
        private void GenerateRotationNodes(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;
            List<RotationNode> toReturn = new List<RotationNode>();

            foreach (XmlNode node in values)
            {
                if (node.Name == "RotationNode")
                {
                    toReturn.Add(GenerateRotationNode(node));
                }
            }

            toHandle.RotatingNodes = toReturn;
        }

        /// <summary>
        /// Fills one rotation node by element name; Objects and Position are delegated to helpers,
        /// and the tile coordinates are parsed as integers.
        /// </summary>
        private RotationNode GenerateRotationNode(XmlNode data)
        {
            RotationNode toAdd = new RotationNode();

            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "Objects":
                        toAdd.Objects = GenerateRotatingObjects(node);
                        break;
                    case "Position":
                        toAdd.Position = GeneratePosition(node);
                        break;
                    case "TileX":
                        toAdd.TileX = Convert.ToInt32(node.InnerText);
                        break;
                    case "TileY":
                        toAdd.TileY = Convert.ToInt32(node.InnerText);
                        break;
                }
            }

            return toAdd;
        }

        /// <summary>
        /// Builds a new layer list in document order and replaces the level's list with it; the
        /// Index values in the file are not used for ordering.
        /// </summary>
        private void GenerateLayers(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            List<Layer> toReturn = new List<Layer>();
            foreach (XmlNode node in values)
            {
                if (node.Name == "Layer")
                {
                    toReturn.Add(GenerateLayer(node));
                }
            }

            toHandle.Layers = toReturn;
        }

        /// <summary>
        /// Index is read past without use. ScrollRate and ScrollRateX both set ScrollRateX, so if
        /// both appear, the one later in the file wins.
        /// </summary>
        private Layer GenerateLayer(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;
            Layer toReturn = new Layer();
            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "Index":
                        break;
                    case "TextureName":
                        toReturn.TextureName = node.InnerText;
                        break;
                    case "ScrollRate":
                        toReturn.ScrollRateX = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "ScrollRateX":
                        toReturn.ScrollRateX = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "ScrollRateY":
                        toReturn.ScrollRateY = (float)Convert.ToDouble(node.InnerText);
                        break;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Collects one RotatingObject per matching child into a new list, which becomes the node's
        /// Objects.
        /// </summary>
        private List<RotatingObject> GenerateRotatingObjects(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            List<RotatingObject> toReturn = new List<RotatingObject>();

            foreach (XmlNode node in values)
            {
                if (node.Name == "RotatingObject")
                {
                    toReturn.Add(GenerateRotatingObject(node));
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Fills one rotating object by element name. Rotation accepts only Left and Right, and any
        /// other text leaves it as the constructor set it.
        /// </summary>
        private RotatingObject GenerateRotatingObject(XmlNode data)
        {
            RotatingObject toReturn = new RotatingObject();

            XmlNodeList values = data.ChildNodes;

            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "TextureName":
                        toReturn.TextureName = node.InnerText;
                        break;
                    case "Speed":
                        toReturn.Speed = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "Angle":
                        toReturn.Angle = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "Radius":
                        toReturn.Radius = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "Rotation":
                        if (node.InnerText.Equals("Left"))
                        {
                            toReturn.Rotation = FaceDirection.Left;
                        }
                        if (node.InnerText.Equals("Right"))
                        {
                            toReturn.Rotation = FaceDirection.Right;
                        }
                        break;
                    case "Visible":
                        toReturn.Visible = Convert.ToBoolean(node.InnerText);
                        break;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Reads X and Y as doubles narrowed to float. new Vector2() starts at zero, so a missing
        /// coordinate loads as 0.
        /// </summary>
        private Vector2 GeneratePosition(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            Vector2 toReturn = new Vector2();

            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "X":
                        toReturn.X = (float)Convert.ToDouble(node.InnerText);
                        break;
                    case "Y":
                        toReturn.Y = (float)Convert.ToDouble(node.InnerText);
                        break;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Builds a new list from the ParticleSetting children and replaces the level's
        /// ParticleSettings with it.
        /// </summary>
        private void GenerateParticleSettings(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            List<ParticleSettings> toReturn = new List<ParticleSettings>();

            foreach (XmlNode node in values)
            {
                if (node.Name == "ParticleSetting")
                {
                    toReturn.Add(GenerateParticleSetting(node));
                }
            }

            toHandle.ParticleSettings = toReturn;
        }

        /// <summary>
        /// Fills one simple particle setting by element name. Both Particletype, the spelling Save
        /// writes, and ParticleType fall through to the same type switch. Type names outside
        /// Centered, Falling and Rising leave ParticleType as the constructor set it.
        /// </summary>
        private ParticleSettings GenerateParticleSetting(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            ParticleSettings toReturn = new ParticleSettings();

            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "Name":
                        toReturn.Name = node.InnerText;
                        break;
                    case "Particletype":
                    case "ParticleType":
                        switch (node.InnerText)
                        {
                            case "Centered":
                                toReturn.ParticleType = SimpleParticleEngine.ParticleType.Centered;
                                break;
                            case "Falling":
                                toReturn.ParticleType = SimpleParticleEngine.ParticleType.Falling;
                                break;
                            case "Rising":
                                toReturn.ParticleType = SimpleParticleEngine.ParticleType.Rising;
                                break;
                        }
                        break;
                    case "ChangingColor":
                        toReturn.ChangingColor = Convert.ToBoolean(node.InnerText);
                        break;
                    case "NumberParticles":
                        toReturn.NumberParticles = Convert.ToInt32(node.InnerText);
                        break;
                    case "IncreaseParticles":
                        toReturn.IncreaseParticles = Convert.ToInt32(node.InnerText);
                        break;
                    case "TTL":
                        toReturn.TTL = Convert.ToInt32(node.InnerText);
                        break;
                    // Maps the five emitter position names back to the enum; other text leaves
                    // EmitterPosition unchanged.
                    case "EmitterPosition":
                        switch (node.InnerText)
                        {
                            case "Enemy":
                                toReturn.EmitterPosition = ParticleEmitterPosition.Enemy;
                                break;
                            case "Gem":
                                toReturn.EmitterPosition = ParticleEmitterPosition.Gem;
                                break;
                            case "Player":
                                toReturn.EmitterPosition = ParticleEmitterPosition.Player;
                                break;
                            case "Tile":
                                toReturn.EmitterPosition = ParticleEmitterPosition.Tile;
                                break;
                            case "Vector2D":
                                toReturn.EmitterPosition = ParticleEmitterPosition.Vector2D;
                                break;
                        }
                        break;
                    case "Object":
                        toReturn.Object = node.InnerText;
                        break;
                    case "StartsWithLevel":
                        toReturn.StartsWithLevel = Convert.ToBoolean(node.InnerText);
                        break;
                    case "Textures":
                        toReturn.Textures = GenerateParticleTextures(node);
                        break;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Reads each Texture child's text into a new list in document order, which replaces the
        /// setting's Textures.
        /// </summary>
        private List<string> GenerateParticleTextures(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            List<string> toReturn = new List<string>();

            foreach (XmlNode node in values)
            {
                if (node.Name == "Texture")
                {
                    toReturn.Add(node.InnerText);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Builds a new list from the AdvancedParticleSetting children and replaces the level's
        /// AdvancedParticleSettings with it.
        /// </summary>
        private void GenerateAdvancedParticleSettings(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            List<AdvancedParticleSettings> toReturn = new List<AdvancedParticleSettings>();

            foreach (XmlNode node in values)
            {
                if (node.Name == "AdvancedParticleSetting")
                {
                    toReturn.Add(GenerateAdvancedParticleSetting(node));
                }
            }

            toHandle.AdvancedParticleSettings = toReturn;
        }

        /// <summary>
        /// Fills one advanced particle setting by element name. Only Smoke and Explosion are
        /// recognised as types, and other text leaves ParticleType unchanged. Period and Scale stay
        /// doubles, with no narrowing to float.
        /// </summary>
        private AdvancedParticleSettings GenerateAdvancedParticleSetting(XmlNode data)
        {
            XmlNodeList values = data.ChildNodes;

            AdvancedParticleSettings toReturn = new AdvancedParticleSettings();

            foreach (XmlNode node in values)
            {
                switch (node.Name)
                {
                    case "Name":
                        toReturn.Name = node.InnerText;
                        break;
                    case "ParticleType":
                        switch (node.InnerText)
                        {
                            case "Smoke":
                                toReturn.ParticleType = AdvancedParticleEngine.ParticleType.Smoke;
                                break;
                            case "Explosion":
                                toReturn.ParticleType = AdvancedParticleEngine.ParticleType.Explosion;
                                break;
                        }
                        break;
                    case "NumberEffects":
                        toReturn.NumberEffects = Convert.ToInt32(node.InnerText);
                        break;
                    case "IsContinous":
                        toReturn.IsContinous = Convert.ToBoolean(node.InnerText);
                        break;
                    case "Period":
                        toReturn.Period = Convert.ToDouble(node.InnerText);
                        break;
                    case "Scale":
                        toReturn.Scale = Convert.ToDouble(node.InnerText);
                        break;
                    // Uses the same five emitter position names as the simple settings; other text
                    // leaves EmitterPosition as the constructor set it.
                    case "EmitterPosition":
                        switch (node.InnerText)
                        {
                            case "Enemy":
                                toReturn.EmitterPosition = ParticleEmitterPosition.Enemy;
                                break;
                            case "Gem":
                                toReturn.EmitterPosition = ParticleEmitterPosition.Gem;
                                break;
                            case "Player":
                                toReturn.EmitterPosition = ParticleEmitterPosition.Player;
                                break;
                            case "Tile":
                                toReturn.EmitterPosition = ParticleEmitterPosition.Tile;
                                break;
                            case "Vector2D":
                                toReturn.EmitterPosition = ParticleEmitterPosition.Vector2D;
                                break;
                        }
                        break;
                    case "Object":
                        toReturn.Object = node.InnerText;
                        break;
                    case "StartsWithLevel":
                        toReturn.StartsWithLevel = Convert.ToBoolean(node.InnerText);
                        break;
                    case "Texture":
                        toReturn.Texture = node.InnerText;
                        break;
                }
            }

            return toReturn;
        }
    }
}
