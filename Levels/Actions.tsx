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
 <!-- firework: bursts in a plus -->
 <tile id="19">
  <properties>
   <property name="ActionType" value="Bomb_Firework"/>
  </properties>
 </tile>
 <!-- mine: laid where it lands (id 20 on the enemy layer is a mine laid from the start) -->
 <tile id="20">
  <properties>
   <property name="ActionType" value="Bomb_Mine"/>
  </properties>
 </tile>
 <!-- magnet: pulls the enemies in its line one square toward it -->
 <tile id="21">
  <properties>
   <property name="ActionType" value="Bomb_Magnet"/>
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
 <!-- wait: the enemies take a move -->
 <tile id="36">
  <properties>
   <property name="ActionType" value="Special_Wait"/>
  </properties>
 </tile>
 <!-- loop: plays the sequence before it again, once -->
 <tile id="37">
  <properties>
   <property name="ActionType" value="Special_Loop"/>
  </properties>
 </tile>
 <!-- remote: switches the red and blue bumpers -->
 <tile id="38">
  <properties>
   <property name="ActionType" value="Special_Remote"/>
  </properties>
 </tile>
</tileset>
