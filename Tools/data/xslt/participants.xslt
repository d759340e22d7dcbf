<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <!-- Listes des participants et de pesée ("type" : mode de pesée) -->
  <xsl:param name="type"/>
  <xsl:key name="club" match="clubs/club" use="@ID"/>
  <xsl:key name="ceinture" match="ceintures/ceinture" use="@ID"/>
  <xsl:template match="/export">
    <table border="1" width="100%">
      <tr><th>Nom</th><th>Prénom</th><th>Club</th><th>Grade</th><th>Équipe</th><th>Poids</th><th>Présent</th></tr>
      <xsl:for-each select="judokas/judoka">
        <tr>
          <td><xsl:value-of select="@nom"/></td>
          <td><xsl:value-of select="@prenom"/></td>
          <td><xsl:value-of select="key('club', @club)/nom"/></td>
          <td><xsl:value-of select="key('ceinture', @grade)/@nom"/></td>
          <td><xsl:value-of select="@equipe"/></td>
          <td><xsl:value-of select="@poids"/></td>
          <td><xsl:if test="@present = 'true'">Oui</xsl:if></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
