<?xml version="1.0" encoding="UTF-8"?>
<tileset version="1.10" tiledversion="1.10.2" name="Actions" tilewidth="32" tileheight="32" tilecount="45" columns="0">
 <grid orientation="orthogonal" width="1" height="1"/>
 <!-- positive potion: aim height x2 -->
 <tile id="0">
  <properties>
   <property name="ActionType" value="Potion"/>
   <property name="Potion" value="1"/>
  </properties>
 </tile>
 <!-- negative potion: aim height x0.5 -->
 <tile id="9">
  <properties>
   <property name="ActionType" value="Potion"/>
   <property name="Potion" value="-0.5"/>
  </properties>
 </tile>
 <!-- bomb -->
 <tile id="18">
  <properties>
   <property name="ActionType" value="Bomb_Bomb"/>
  </properties>
 </tile>
 <!-- move aim 1 right -->
 <tile id="27">
  <properties>
   <property name="ActionType" value="Move"/>
   <property name="Move" value="1"/>
  </properties>
 </tile>
 <!-- move aim 1 left -->
 <tile id="28">
  <properties>
   <property name="ActionType" value="Move"/>
   <property name="Move" value="-1"/>
  </properties>
 </tile>
 <!-- move aim 2 right -->
 <tile id="29">
  <properties>
   <property name="ActionType" value="Move"/>
   <property name="Move" value="2"/>
  </properties>
 </tile>
</tileset>
