<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <!-- Classement final d'une épreuve, ou classement des poules d'une phase -->
  <xsl:key name="club" match="clubs/club" use="@ID"/>
  <xsl:template match="/export[classement]" priority="1">
    <table border="1" width="100%">
      <tr><th>Rang</th><th>Nom</th><th>Prénom</th><th>Club</th></tr>
      <xsl:for-each select="classement/participant">
        <tr><td><xsl:value-of select="@classementFinal"/></td><td><xsl:value-of select="@nom"/></td><td><xsl:value-of select="@prenom"/></td><td><xsl:value-of select="key('club', @club)/nom"/></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>
  <xsl:template match="/export">
    <table border="1" width="100%">
      <tr><th>Poule</th><th>Nom</th><th>Prénom</th><th>Victoires</th><th>Points</th></tr>
      <xsl:for-each select="participants/participant">
        <xsl:sort select="@poule" data-type="number"/>
        <xsl:sort select="@nbVictoires" data-type="number" order="descending"/>
        <xsl:sort select="@cumulPoints" data-type="number" order="descending"/>
        <tr><td><xsl:value-of select="@poule"/></td><td><xsl:value-of select="@nom"/></td><td><xsl:value-of select="@prenom"/></td><td><xsl:value-of select="@nbVictoires"/></td><td><xsl:value-of select="@cumulPoints"/></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
