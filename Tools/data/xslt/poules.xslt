<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <!-- Répartition des judokas dans les poules -->
  <xsl:key name="poule" match="participants/participant" use="@poule"/>
  <xsl:key name="club" match="clubs/club" use="@ID"/>
  <xsl:template match="/export">
    <xsl:for-each select="participants/participant[generate-id() = generate-id(key('poule', @poule)[1])]">
      <h4>Poule <xsl:value-of select="@poule"/></h4>
      <table border="1" width="100%">
        <xsl:for-each select="key('poule', @poule)">
          <tr><td><xsl:value-of select="@position"/></td><td><xsl:value-of select="@nom"/></td><td><xsl:value-of select="@prenom"/></td><td><xsl:value-of select="key('club', @club)/nom"/></td></tr>
        </xsl:for-each>
      </table>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
