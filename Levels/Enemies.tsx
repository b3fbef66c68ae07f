<?xml version="1.0" encoding="UTF-8"?>
<tileset version="1.10" tiledversion="1.10.2" name="Enemies" tilewidth="32" tileheight="32" tilecount="23" columns="0">
 <grid orientation="orthogonal" width="1" height="1"/>
 <!-- Target (TileId 1) -->
 <tile id="0">
  <properties>
   <property name="MoveVx" value="0"/>
  </properties>
 </tile>
 <!-- Starfish (TileId 2) -->
 <tile id="1">
  <properties>
   <property name="MoveVx" value="0"/>
  </properties>
 </tile>
 <!-- DeepOne (TileId 6): flies up when hit -->
 <tile id="5">
  <properties>
   <property name="MoveVx" value="0"/>
   <property name="DeathVy" value="1"/>
  </properties>
 </tile>
 <!-- Roc (TileId 7): moves 1 a round -->
 <tile id="6">
  <properties>
   <property name="MoveVx" value="1"/>
  </properties>
 </tile>
 <!-- Balloner (TileId 10): falls when its balloon is hit -->
 <tile id="9">
  <properties>
   <property name="DeathVy" value="-1"/>
  </properties>
 </tile>
</tileset>
